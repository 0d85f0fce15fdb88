using System;
using System.Collections.Generic;
using Ralnorex.Paradigm;
using MiniJSON;
using UnityEngine;

/// <summary>
/// A <c>CostML</c> represents a cost/progress pair. It can be checked to see if enough progress has been made. Every
/// token in ML (Makeup Language) is a <c>CostML</c>.
/// </summary>
public abstract class CostML<T> : CostML
    where T : IClipNumeric
{
    private bool _scheduled;
    public event Action<CostML<T>> OnProgress;
    public event Action<CostML<T>> OnFrameAfterProgress;
    protected CostML<T> _parent;
    protected IClipNumeric.Rounding _rounding;
    protected object[] _vars;

    /// <summary>
    /// Make a CostML.
    /// </summary>
    /// <param name="ml">An object[] of new cost ml tokens in C# form (this will often be what is retrieved from JSON).</param>
    /// <param name="funcLevel">The function level this cost ml has.</param>
    /// <param name="who">The owner of this cost ml.</param>
    /// <param name="vars">Variables that will be injected into function calls when it's encountered.</param>
    /// <returns>A CostML representing the ml.</returns>
    public static CostML<T> Make(List<object> ml, int funcLevel = 1,
                                 ParadigmObject who = null, params object[] vars)
    {
        // A null owner falls back to Game.Me, as in every factory here.
        return new CostMLNode<T>(ml, funcLevel, who ?? Game.Me, vars);
    }

    /// <summary>
    /// Make a CostML from a string of Makeup Language (ML).
    /// </summary>
    /// <param name="ml">A string representing new cost ml in a specified format.</param>
    /// <param name="funcLevel">The function level this cost ml has.</param>
    /// <param name="who">The owner of this cost ml.</param>
    /// <param name="vars">Variables that will be injected into function calls when it's encountered.</param>
    /// <returns>A new CostML node that contains all tokens.</returns>
    public static CostML<T> Make(string ml, int funcLevel = 1, ParadigmObject who = null, params object[] vars)
    {
        return new CostMLNode<T>(ml, funcLevel, who ?? Game.Me, vars);
    }

    /// <summary>
    /// Make a CostML from ML for a profile: the profile id is the first var, so "%VAR1%" in a token
    /// (a currency's rarity) reads it.
    /// </summary>
    public static CostML<T> Make(string ml, int funcLevel, ParadigmObject who = null, int profileId = 0)
    {
        return Make(ml, funcLevel, who, new object[] { profileId });
    }

    /// <summary>
    /// Make a CostML empty node.
    /// </summary>
    /// <param name="funcLevel">The function level this cost ml has.</param>
    /// <param name="who">The owner of this cost ml.</param>
    /// <returns>A new CostML node that has no tokens.</returns>
    public static CostML<T> Make(int funcLevel = 1, ParadigmObject who = null)
    {
        return new CostMLNode<T>(funcLevel, who ?? Game.Me);
    }

    public virtual IClipNumeric.Rounding rounding
    {
        get
        {
            return _rounding;
        }
        set
        {
            _rounding = value;
        }
    }

    public abstract bool canAfford { get; }

    // Whether or not this cost ml has the minimum amount required to make progress.
    public abstract bool canAffordAny { get; }

    // How many times this cost ml has enough progress represented in it to have a full cost.
    public abstract int affordCount { get; }

    // Unmodified progress made towards the cost progress.
    public abstract T absoluteProgress { get; }

    // The percent of completion.
    public abstract float percentProgress { get; }

    public IClipNumeric absTarget
    {
        get
        {
            return absoluteTarget;
        }
    }

    // The absolute cost to reach completion of the cost.
    public abstract T absoluteTarget { get; }

    public abstract void activateEvents();

    public abstract void dispose();

    public abstract void addCostML(CostML<T> costML);

    public abstract void addTokens(CostML<T> costML);

    public abstract void setFuncLevel(int i);

    public abstract T1 getTokenCasted<T1>(int index) where T1 : CostML<T>;

    public abstract CostML<T> getToken(int index);

    public abstract void charge();

    public abstract void pay();

    /// <summary>
    /// Raises progress on this node and every ancestor, so a leaf change reaches the root's
    /// listeners.
    /// </summary>
    protected void progressOccurred()
    {
        if (OnProgress != null)
        {
            OnProgress(this);
        }
        if (_parent != null)
        {
            _parent.progressOccurred();
        }
        if (!_scheduled)
        {
            scheduleNextFrameProgress();
        }
    }

    private void scheduleNextFrameProgress()
    {
        // At most one next-frame callback is pending; further progress in the same frame is merged
        // into it.
        if (OnFrameAfterProgress != null && !_scheduled)
        {
            _scheduled = true;
            if (_nextFrame == null)
            {
                // Cached so each wait reuses one delegate.
                _nextFrame = nextFrame;
            }
            Game.Singleton.WaitOneFrame(_nextFrame);
        }
    }

    private Action _nextFrame;
    private void nextFrame()
    {
        OnFrameAfterProgress(this);
        _scheduled = false;
    }

    public void setParent(CostML<T> parent)
    {
        _parent = parent;
    }

    public abstract CostML getCostMLToken(int i);

    public abstract int getInt(string col);

    public T runFunc(string func, int funcLevel)
    {
        return Functions.run<T>(func, funcLevel);
    }

    public T oneValue()
    {
        // T must have a constructor taking one int.
        return (T)Activator.CreateInstance(typeof(T), 1);
    }

    public T zeroValue()
    {
        return (T)Activator.CreateInstance(typeof(T), 0);
    }

    public System.Type getGenericType
    {
        get
        {
            return typeof(T);
        }
    }

    public abstract object[] vars { get; }
}

public class CostMLNode<T> : CostML<T>, CostMLNode
    where T : IClipNumeric
{
    private ParadigmObject _who;
    private int _funcLevel;
    private bool _events;
    private List<CostML> _tokens = new List<CostML>();

    public CostMLNode(int funcLevel = 1, ParadigmObject who = null)
    {
        _who = who ?? Game.Me;
        _funcLevel = funcLevel;
    }

    public CostMLNode(List<object> ml, int funcLevel = 1, ParadigmObject who = null, object[] vars = null)
    {
        _who = who ?? Game.Me;
        _funcLevel = funcLevel;
        _vars = vars;
        // Tokens are built before events exist on this node, so none are activated yet.
        addTokens(ml);
    }

    public CostMLNode(string ml, int funcLevel = 1, ParadigmObject who = null, object[] vars = null)
    {
        _who = who ?? Game.Me;
        _funcLevel = funcLevel;
        _vars = vars;
        // Input must be a JSON array; anything else makes parsed null and addTokens throws.
        List<object> parsed = Json.Deserialize(ml) as List<object>;
        addTokens(parsed);
    }

    private void addTokens(List<object> parsed)
    {
        foreach (object t in parsed)
        {
            Dictionary<string, object> token = t as Dictionary<string, object>;
            System.Type tt;
            CostML<T> ct;
            // Every token needs a "type" key listed in Config.CostMLMap, or construction stops
            // with an exception.
            string type = token["type"].ToString();
            if (!Config.CostMLMap.ContainsKey(type))
                throw new Exception("NOT COST ML TOKEN FOR: " + type);
            tt = Config.CostMLMap[type].MakeGenericType(typeof(T));
            // The token type must have a constructor taking the token dictionary, func level,
            // owner and parent node.
            ct = (CostML<T>)Activator.CreateInstance(tt, token, _funcLevel, _who, this);
            _tokens.Add(ct);
            ct.rounding = _rounding;
            if (_events)
            {
                ct.activateEvents();
            }
        }
    }

    public override bool canAfford
    {
        get
        {
            // An empty node can afford, because every check passes vacuously.
            for (int i = 0; i < _tokens.Count; i++)
            {
                if (!_tokens[i].canAfford)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public override bool canAffordAny
    {
        get
        {
            // True if at least one token can afford any of its cost; a leaf only when it can
            // afford all of it.
            foreach (CostML<T> t in _tokens)
            {
                if (t.canAffordAny)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public override int affordCount
    {
        get
        {
            // The smallest count among the tokens; tokens of 3 and 5 give 3, and no tokens gives
            // 0.
            int count = 0;
            bool first = false;
            foreach (CostML<T> t in _tokens)
            {
                if (!first)
                {
                    count = t.affordCount;
                    first = true;
                }
                else
                {
                    count = Mathf.Min(count, t.affordCount);
                }
            }
            return count;
        }
    }

    public override T absoluteProgress
    {
        get
        {
            // A single token is returned as is, without adding it to a new zero.
            if (_tokens.Count == 1)
            {
                return (_tokens[0] as CostML<T>).absoluteProgress;
            }
            T ret = (T)Activator.CreateInstance(typeof(T), 0);
            foreach (CostML<T> t in _tokens)
            {
                ret = (T)(object)((IClipNumeric)ret + (IClipNumeric)t.absoluteProgress);
            }
            return ret;
        }
    }

    public override T absoluteTarget
    {
        get
        {
            if (_tokens.Count == 1)
            {
                return (_tokens[0] as CostML<T>).absoluteTarget;
            }
            T ret = (T)Activator.CreateInstance(typeof(T), 0);
            foreach (CostML<T> t in _tokens)
            {
                ret = (T)(object)((IClipNumeric)ret + (IClipNumeric)t.absoluteTarget);
            }
            return ret;
        }
    }

    public override float percentProgress
    {
        get
        {
            return absoluteProgress.asPercentOf(absoluteTarget);
        }
    }

    public override void activateEvents()
    {
        if (!_events)
        {
            _events = true;
            foreach (CostML<T> t in _tokens)
            {
                t.activateEvents();
            }
        }
    }

    public override void dispose()
    {
        foreach (CostML<T> t in _tokens)
        {
            t.dispose();
        }
    }

    public override void addCostML(CostML<T> costML)
    {
        _tokens.Add(costML);
        // Unlike addTokens, this sets the parent, so progress from the added node climbs through
        // this one.
        costML.setParent(this);
    }
    
    public override void setFuncLevel(int i)
    {
        _funcLevel = i;
        foreach(CostML<T> t in _tokens)
        {
            t.setFuncLevel(i);
        }
    }

    /// <summary>
    /// This will not take control over the node passed in. Rather, this takes independent control over the tokens
    /// in the node that exists in root.costmlToken (its tokens).
    /// </summary>
    public override void addTokens(CostML<T> costML)
    {
        if (costML is CostMLNode<T>)
        {
            // The moved tokens keep their old parent, so their progress still notifies the source
            // node, not this one.
            foreach (CostML<T> t in (costML as CostMLNode<T>).tokens)
            {
                _tokens.Add(t);
                t.rounding = rounding;
                if (_events)
                {
                    t.activateEvents();
                }
            }
        } else
        {
            _tokens.Add(costML);
            costML.rounding = rounding;
            if (_events)
            {
                costML.activateEvents();
            }
        }
    }

    public override T1 getTokenCasted<T1>(int index)
    {
        return (T1)(object)_tokens[index];
    }

    public override void charge()
    {
        foreach (CostML<T> t in _tokens)
        {
            t.charge();
        }
    }

    public override void pay()
    {
        foreach (CostML<T> t in _tokens)
        {
            t.pay();
        }
    }

    public override IClipNumeric.Rounding rounding
    {
        set
        {
            base.rounding = value;
            foreach (CostML<T> t in _tokens)
            {
                // Reads the value the base setter just stored, so children get the new rounding.
                t.rounding = rounding;
            }
        }
    }

    public override CostML<T> getToken(int index)
    {
        return _tokens[index] as CostML<T>;
    }

    public List<CostML> tokens
    {
        get
        {
            return _tokens;
        }
    }

    public override CostML getCostMLToken(int i)
    {
        return _tokens[i];
    }

    public override int getInt(string col)
    {
        // Reads only the first token; an empty node throws.
        return _tokens[0].getInt(col);
    }

    public override object[] vars
    {
        get
        {
            return _vars;
        }
    }
}

public abstract class CostMLLeaf<T> : CostML<T>, CostML, CostMLLeaf
    where T : IClipNumeric
{
    protected int _funcLevel;
    protected ParadigmObject _who;
    protected Dictionary<string, object> _token = new Dictionary<string, object>();

    public CostMLLeaf(Dictionary<string, object> token, int funcLevel, ParadigmObject who, CostML<T> parent)
    {
        _token = token;
        _funcLevel = funcLevel;
        _who = who;
        _parent = parent;
    }

    public abstract bool isSimilarTo(CostMLLeaf<T> token);

    public abstract void merge(CostMLLeaf<T> token);

    public override object[] vars
    {
        get
        {
            return _parent.vars;
        }
    }

    public override float percentProgress
    {
        get
        {
            return absoluteProgress.asPercentOf(absoluteTarget);
        }
    }

    public override int affordCount
    {
        get
        {
            // Number of whole costs the balance covers, as IClipNumeric's dividedByToInt defines
            // it.
            return absoluteProgress.dividedByToInt(absoluteTarget);
        }
    }

    public override bool canAfford
    {
        get
        {
            return absoluteProgress >= absoluteTarget;
        }
    }

    public override bool canAffordAny
    {
        get
        {
            return canAfford;
        }
    }

    public override int getInt(string col)
    {
        if (!_token.TryGetValue(col, out object ret))
        {
            Debug.LogError("Column not found: " + col);
            return 0;
        }
        return castToInt(ret, col);
    }

    protected int castToInt(object ret, string saveToColumn = null)
    {
        if (ret is int)
        {
            return (int)ret;
        }
        else if (ret is null)
        {
            return 0;
        }
        else if (ret is string && (ret as string).StartsWith("%VAR"))
        {
            string v = ret as string;
            // Strips the four-character prefix and one trailing character; "%VAR2%" gives "2",
            // which selects vars[1].
            v = v.Substring(4, v.Length - 5);
            int val = (int)vars[int.Parse(v) - 1];

            // Writes the resolved number back so later reads skip the lookup.
            if (saveToColumn is object)
                _token[saveToColumn] = val;

            return val;
        }
        else if (ret is string)
        {
            // Other strings are evaluated as functions at the current func level and floored.
            return Mathf.FloorToInt(Functions.run(ret as string, _funcLevel));
        }
        return Convert.ToInt32(ret);
    }

    public bool getBool(string col)
    {
        if (!_token.ContainsKey(col))
        {
            return false;
        }
        return Convert.ToBoolean(_token[col]);
    }

    public T getGeneric(string col)
    {
        object value = _token[col];
        if (value is string && Functions.isFuncString(value.ToString()))
        {
            return runFunc(value.ToString(), _funcLevel);
        }
        return (T)Activator.CreateInstance(typeof(T), value);
    }

    public float getFloat(string col)
    {
        // Non-numeric text is evaluated as a function instead.
        if (!Single.TryParse(_token[col].ToString(), out float ret))
            ret = Functions.run(_token[col].ToString(), _funcLevel);
        return ret;
    }

    public object getObject(string col)
    {
        _token.TryGetValue(col, out object ret);
        return ret;
    }

    public string getString(string col)
    {
        _token.TryGetValue(col, out object ret);
        if (ret is null)
        {
            Debug.LogError("Column not found: " + col);
            return string.Empty;
        }
        return ret is string ? ret as string : ret.ToString();
    }

    public override void addCostML(CostML<T> costML)
    {
        throw new NotImplementedException("Cannot add cost ml to leaf node!");
    }

    public override void addTokens(CostML<T> costML)
    {
        throw new NotImplementedException("Cannot add cost ml to leaf node!");
    }

    public override void setFuncLevel(int i)
    {
        _funcLevel = i;
    }

    public override T1 getTokenCasted<T1>(int index)
    {
        // Leaves have no children, so the index is ignored and the leaf itself is cast.
        return (T1)(object)this;
    }

    public override CostML<T> getToken(int index)
    {
        return this;
    }

    public override CostML getCostMLToken(int i)
    {
        return this;
    }

    public override void charge()
    {
    }

    public override void pay()
    {
    }

    public string type
    {
        get
        {
            return getString("type");
        }
    }
}

public class CostMLCurrency<T> : CostMLLeaf<T>
    where T : IClipNumeric
{
    private bool _events;
    private ParadigmRow _row;

    public CostMLCurrency(Dictionary<string, object> token, int funcLevel, ParadigmObject who, CostML<T> parent)
        : base(token, funcLevel, who, parent)
    {
        // The balance row key is typeId and rarity joined by "|", such as "3|1", created if
        // missing.
        _row = _who["currencies"].getOrCreate(getInt("typeId") + "|" + getInt("rarity"));
    }
    
    public T amount
    {
        get
        {
            return getGeneric("amount");
        }
    }

    public int typeId
    {
        get
        {
            return getInt("typeId");
        }
    }
    
    public int rarity
    {
        get
        {
            return getInt("rarity");
        }
    }

    public override T absoluteProgress
    {
        get
        {
            object stored = _row["amount"];
            // A stored value of another type is converted for the reader; writing it back would
            // be cast back by the row and raise the update that re-reads it, without end.
            if (stored is T)
                return (T)stored;
            else
            {
                return (T)Activator.CreateInstance(typeof(T), stored);
            }
        }
    }

    T _absTarget;
    bool _absTargetValid;
    public override T absoluteTarget
    {
        get
        {
            if (!_absTargetValid)
            {
                _absTargetValid = true;
                // Cached after the first read; only setFuncLevel and merge clear the cache, so a
                // rounding change made later does not affect it.
                _absTarget = (T)(object)getGeneric("amount").round(_rounding);
            }
            return _absTarget;
        }
    }

    public override void setFuncLevel(int i)
    {
        _absTargetValid = false;

        base.setFuncLevel(i);
    }

    public override void charge()
    {
        // charge removes the target from the balance and pay adds it back, so pay refunds one
        // charge.
        _row["amount"] = (_row["amount"] as T) - absoluteTarget;
    }

    public override void pay()
    {
        _row["amount"] = (_row["amount"] as T) + absoluteTarget;
    }

    public override void activateEvents()
    {
        if (!_events)
        {
            _events = true;
            _row.onUpdate += currencyUpdate;
        }
    }

    private void currencyUpdate(ParadigmRow row)
    {
        progressOccurred();
    }

    public override void dispose()
    {
        if (_events)
        {
            // Only unsubscribes if subscribed, and leaves _events set.
            _row.onUpdate -= currencyUpdate;
        }
    }

    public override bool isSimilarTo(CostMLLeaf<T> token)
    {
        return token.type == "currency" && token.getInt("typeId") == getInt("typeId") && token.getInt("rarity") == getInt("rarity");
    }

    public override void merge(CostMLLeaf<T> token)
    {
        // Sums as floats, so amounts are stored back as float whatever T is.
        _token["amount"] = getFloat("amount") + token.getFloat("amount");
        _absTargetValid = false;
    }
}
