/*
 * Tracks damage against a health total for one enemy and shows what is left on a fill bar. Once
 * damage reaches the total, the enemy dies once: it is handed to the killer component, a
 * level-based reward is paid and code is dropped, and pop-up texts show the damage and the reward.
 */
using UnityEngine;
using UnityEngine.UI;

public class InceptionCharacter : MonoBehaviour
{
    [SerializeField]
    private GameObject _healthbar;
    Image _foreground;

    BigInteger _health = new BigInteger(100);
    BigInteger _damageTaken = new BigInteger(0);
    bool _alive = true;

    void Start()
    {
        _foreground = _healthbar.transform.Find("foreground").GetComponent<Image>();
        updateBar();
    }

    void updateBar()
    {
        // setHealth can run before Start has found the bar. In that case only the value is stored,
        // and Start draws it.
        if (_foreground == null)
            return;


        _foreground.fillAmount = 1 - _damageTaken.asPercentOf(_health);
    }

    public void setHealth(BigInteger health)
    {
        _health = health;
        updateBar();
    }

    public void acceptDamage(BigInteger damage, bool oneUpText = true)
    {
        // _alive is cleared first thing in die(), so hits that land after the killing blow change
        // nothing.
        if (_alive == false) return;

        if (oneUpText == true)
        {
            Game.Context.GetComponent<InceptionOneUpText>().play(gameObject, Helpers.NumberToHuman(damage.ToString(), 
                Helpers.NumberToHumanFormat.Standard, 60, 3) + " Damage");
        }

        _damageTaken += damage;
        updateBar();

        // Damage builds up across calls. With health 100, hits of 60 and 40 reach 100 and trigger
        // death.
        if (_damageTaken >= _health) die();
    }

    void die()
    {
        _alive = false;
        Game.Context.GetComponent<InceptionKiller>().kill(this);
        string formula = Helpers.settingString(9);
        // The reward comes from setting 9's cost formula, evaluated at the current level and paid
        // to the player.
        var loc = CostML<BigInteger>.Make(formula, Game.Context.GetComponent<InceptionLevel>().currentLevel);
        loc.pay();
        
        Game.Context.GetComponent<InceptionCodeDropper>().drop(gameObject);

        Game.Context.GetComponent<InceptionOneUpText>().play(
            GameObject.Find("linesOfCode/text"), "+" + Helpers.NumberToHuman(loc.absoluteTarget.ToString(), 
                Helpers.NumberToHumanFormat.Standard, 60, 3));
    }
}
