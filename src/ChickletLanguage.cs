/*
 * Changes the language to the code in this item's data and closes its modal; once the change
 * finishes, the main context is rebuilt.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChickletLanguage : MonoBehaviour {

    public void tapLanguage() {
        Stringuistics.ChangeLanguage(GetComponent<TieInDispatcher>().lastDataSource.getString("code"), afterChange);
        GetComponentInParent<MonoModal>().close();
    }

    void afterChange() {
        Game.Singleton.toContext(-1);
        Game.Singleton.toContext("ContextMain");
    }

}
