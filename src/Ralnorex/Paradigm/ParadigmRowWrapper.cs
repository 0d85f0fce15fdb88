using UnityEngine;
using System.Collections.Generic;

namespace Ralnorex.Paradigm {
    /// <summary>
    /// Pairs a player row with the type row it is shown with.
    /// </summary>
    public class ParadigmRowWrapper {
        public ParadigmRowWrapper(ParadigmRow row, TypeRow type) {
            _row = row;
            _type = type;
        }

        private ParadigmRow _row;
        private TypeRow _type;

        public ParadigmRow row {
            get { return _row; }
        }

        public TypeRow type {
            get { return _type; }
        }
    }
}
