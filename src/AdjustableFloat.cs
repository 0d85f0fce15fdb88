/*
 * Holds a float built from a base value plus additive and multiplicative adjustments, and pushes
 * each new result through onChange. Each Adjustment handle calls back into the AdjustableFloat
 * that owns it, which then recomputes everything from scratch. Callers keep the handle so they can
 * change or remove their contribution later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[Serializable]
public class AdjustableFloat
{
    public enum Rounding { Nearest, Down,None };

    [Serializable]
    public class Adjustment
    {
        private float _value;
        private Action _onChange;
        private AdjustableFloat _host;

        public Adjustment(Action onChange, AdjustableFloat host)
        {
            _host = host;
            _onChange = onChange;
        }

        public void adjust(float f)
        {
            _value += f;
            _onChange();
        }

        public float value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                _onChange();
            }
        }

        public void remove()
        {
            _host.remove(this);

        }
    }

    public event Action<float> onChange;

    [SerializeField]
    private float _adjustedValue;
    private float _baseValue;
    private List<Adjustment> _add = new List<Adjustment>();
    private List<Adjustment> _mult = new List<Adjustment>();

    private Rounding _rounding = Rounding.None;

    public AdjustableFloat(Rounding rounding = Rounding.None, float baseValue = 1)
    {
        _rounding = rounding;
        _baseValue = baseValue;
        _adjustedValue = _baseValue;
    }

    public Adjustment addAdditive()
    {
        // A new adjustment starts at 0, and no recompute runs here, so value only changes once the
        // handle is first set or adjusted.
        var a = new Adjustment(update,this);
        _add.Add(a);
        return a;
    }

    public Adjustment addMultiplicative()
    {
        // Give this handle a factor promptly: it starts at 0, so the next recompute multiplies the
        // result down to zero.
        var a = new Adjustment(update, this);
        _mult.Add(a);
        return a;
    }

    public void remove(Adjustment a)
    {
        if (_add.Contains(a))
        {
            _add.Remove(a);
        }
        else if (_mult.Contains(a))
        {
            _mult.Remove(a);
        }
        update();
    }

    /// <summary>
    /// All additions are applied before any multiplication. For example, base 1 with an additive of
    /// 2 and a multiplicative of 3 gives (1 + 2) × 3 = 9. No rounding happens on this path.
    /// </summary>
    private void update()
    {
        float f = _baseValue;
        foreach (var a in _add)
        {
            f += a.value;
        }

        foreach (var a in _mult)
        {
            f *= a.value;
        }
        _adjustedValue = f;
        if(onChange!=null) onChange(_adjustedValue);
    }

    public float value
    {
        get
        {
             return _adjustedValue;
        }
    }

    /// <summary>
    /// Runs the same adjustments over a caller's input instead of the base value, and only this
    /// path applies the rounding mode. For example, input 2.6 with no adjustments under Down
    /// returns 2.
    /// </summary>
    public float apply(float input)
    {
        foreach (var a in _add)
        {
            input += a.value;
        }

        foreach (var a in _mult)
        {
            input *= a.value;
        }

        if(_rounding == Rounding.Nearest)
        {
            input = Mathf.Round(input);
        }else if (_rounding == Rounding.Down)
        {
            input = Mathf.Floor(input);
        }
        return input;
    }

}
