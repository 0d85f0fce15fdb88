// Namespaces that the scripts name only in using lines; nothing in them is used.
namespace Assets.Scripts { }
namespace Ralnorex.PromiseFulfiller { }
namespace Ralnorex.Common { }
