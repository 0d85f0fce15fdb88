/*
 * Schedules a recurring promo offer. Once the wait from setting 16 has passed since the last promo
 * time, and promos are active, the machine enters StatePending, which rolls a multiplier increment
 * and a payout. activatePromo opens ModalPromo. On success the increment is added to the
 * multiplier and the payout to currency "1|<profile>"; either outcome restarts the wait. State is
 * static so properties read without an instance, the last promo time is mirrored into the profile
 * row, and OnUpdate tells listeners when values change.
 */
using System;
using Ralnorex.Paradigm;
using UnityEngine;

public class PromoManager : MonoStateMachine
{
    public static Action OnUpdate;
    static double _LastPromoTime;
    static int _WaitTime;
    static float _MaxMult;
    static float _NextMultIncr;
    static BigInteger _NextPayout;

    static float _CurMult = 1;

    public static float CurMult {
        get { return _CurMult; }
    }

    public static float MaxMult {
        get { return _MaxMult; }        
    }

    public static double LastPromoTime {
        get { return _LastPromoTime; }        
    }

    public static float NextMultIncr {
        get { return _NextMultIncr; }        
    }

    public static BigInteger NextPayout {
        get { return _NextPayout; }        
    }

    /// <summary>
    /// False while no time is set; with last 1000 and wait 300 it turns true once server time
    /// exceeds 1300.
    /// </summary>
    public static bool AwaitingPromo { get { return ServerTime.getAccurate() > _LastPromoTime + _WaitTime && _LastPromoTime != 0; } }
    
    /// <summary>
    /// Resets the multiplier to 1 and restarts the wait from now, saving the time to the profile
    /// row.
    /// </summary>
    public static void ResetProgress(int profileId = 1)
    {
        _CurMult = 1;
        _LastPromoTime = ServerTime.getAccurate();
        Game.Me["profiles"][profileId]["last_promo"] = _LastPromoTime;
    }

    static bool _Active = true;

    public static bool Active {
        get {
            return _Active;
        }
    }

    /// <summary>
    /// Turning promos off keeps the machine in StateRegular. A lastPromo moves the start of the
    /// wait. Unlike Start, this calls OnUpdate without a null check, so it expects a subscriber.
    /// </summary>
    public void setActive(bool active, double? lastPromo = null)
    {
        _Active = active;
        if (lastPromo.HasValue) {
            _LastPromoTime = lastPromo.Value;
            Game.Me["profiles"][_profileId]["last_promo"] = _LastPromoTime;
        }
        detectState();
        OnUpdate();
    }
    
    int _profileId = 1;

    void Start()
    {
        // Only the first Start loads the time. A stored 0 is seeded with now, so a fresh profile
        // waits a full period.
        if (_LastPromoTime == 0)
        {
            if (Game.Me["profiles"][_profileId].getDouble("last_promo") == 0) {
                Game.Me["profiles"][_profileId]["last_promo"] = ServerTime.getAccurate();
            }
            _LastPromoTime = Game.Me["profiles"][_profileId].getDouble("last_promo");
            // Held back one frame so listeners can subscribe first; the handler is read then, not now.
            Game.Singleton.WaitOneFrame(() => { if (OnUpdate != null) OnUpdate(); });
        }

        _MaxMult = Helpers.settingFloat(17);
        _WaitTime = Helpers.settingInt(16);

        detectState();
    }

    void detectState()
    {
        // Pending needs both the elapsed wait and Active; otherwise the machine is in
        // StateRegular, which keeps polling.
        if (AwaitingPromo && Active)
            toState<StatePending>();
        else
            toState<StateRegular>();
    }

    public void activatePromo()
    {
        // Nothing opens before the wait ends; Active is not checked here.
        if (AwaitingPromo)
            ModalPromo.Make(onSuccess, onFail);
    }

    void onSuccess()
    {
        _CurMult += _NextMultIncr;
        // Reads the currency amount, adds the payout and writes the sum back.
        Game.Me["currencies"].get("1|" + _profileId)["amount"] = Game.Me["currencies"].get("1|" + _profileId).get<BigInteger>("amount") + _NextPayout;
        finishPending(); 
    }

    void onFail()
    {
        finishPending();
    }

    void finishPending()
    {
        // Stamping now makes AwaitingPromo false, so the detectState below returns to
        // StateRegular.
        _LastPromoTime = ServerTime.getAccurate();
        Game.Me["profiles"][_profileId]["last_promo"] = _LastPromoTime;
        OnUpdate();
        detectState();
    }

    class StatePending : MonoState
    {
        public override void enter()
        {
            // Range with ints excludes the top value, so this gives 0.05, 0.10 or 0.15.
            _NextMultIncr = UnityEngine.Random.Range(1, 4) * .05f;
            // Clamps to the room left under _MaxMult: max 1.5, current 1.45, roll 0.10 gives 0.05;
            // at or over the max it gives 0.
            _NextMultIncr = Math.Min(_NextMultIncr, Math.Max(_MaxMult - _CurMult, 0));
            _NextPayout = 0;

            ParadigmRowSet games = Game.Me["games"].where("profile", "=", machine<PromoManager>()._profileId);
            foreach (ParadigmRow g in games) {
                // dps_mult is cut to an int before multiplying, so 2.9 counts as 2.
                _NextPayout += g.get<BigInteger>("dps_base") * new BigInteger((int)g.get<float>("dps_mult"));
            }
            // Scales by setting 18 and a random 10..15, then divides by 10; a sum of 200 with
            // setting 5 and roll 12 gives 200*5*12/10 = 1200.
            _NextPayout = _NextPayout * (BigInteger)Helpers.settingInt(18) * (BigInteger)UnityEngine.Random.Range(10, 16) / (BigInteger)10;
            // Listeners are told once the offer's increment and payout are set.
            if (PromoManager.OnUpdate != null) PromoManager.OnUpdate();
        }
    }

    class StateRegular : MonoState
    {
        public override void enter()
        {
        }
        
        /// <summary>
        /// Polls each frame so the promo shows up once the wait runs out, unless promos are off.
        /// </summary>
        public override void Update()
        {
            if (AwaitingPromo && Active)
                toState<StatePending>();
        }
    }
}
