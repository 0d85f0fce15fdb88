/*
 * Shows an achievement toast on the top-most layer. It slides up 500 units, types out the
 * achievement's comment and plays a chime. After a delayed callback, or on a tap, it slides back
 * down. The first dispose call sets _disposed, so a tap and the timer together start only one
 * slide-out. When the slide-out ends, the finish callback runs and the object is destroyed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;
using Ralnorex.Paradigm;

public class SharedAchievementToast : MonoBehaviour, IAchevementClaimed
{
    [SerializeField]
    GameObject _toast;

    [SerializeField]
    Teletype _teletype;

    int _category;
    bool _disposed;
    Action _onFinish;

    public static SharedAchievementToast Make(int category, int index, Action onFinishCallback)
    {
        return Helpers.create("shared/sharedAchievementToast").
            GetComponent<SharedAchievementToast>().make(category, index, onFinishCallback);
    }

    public SharedAchievementToast make(int category, int index, Action onFinish)
    {
        _onFinish = onFinish;

        _category = category;
        transform.SetCanvasLayer(CanvasManager.Layer.TopMost);

        TypeRow group = TypeSelect.Select("achievement_groups", category);

        // The group's "achievements" field is a comma-separated id list, and index selects a
        // position in it.
        string[] achievementIds = group.getString("achievements").Split(',');

        TypeRow achievement = TypeSelect.Select("achievements", achievementIds[index]);

        var json = new Dictionary<string, object>();
        json["title"] = achievement.getString("name");
        json["head_flat"] = achievement.getString("head_flat");
        // This picks one of three trophy tiers by how far the index sits through the group. With 5
        // ids, indexes 0-1 give 0, 2-3 give 1 and 4 gives 2. Since index is below Length, the
        // result never reaches 3.
        json["trophy"] = ChickletAchievement.TrophyImages[
            (int)Math.Floor((double)index / achievementIds.Length * 3)];

        GetComponent<TieInDispatcher>().dispatch(new TieIn.DataSource(json));


        // this is for the animation
        _toast.transform.DOLocalMoveY(500, 0.5f).SetRelative().
            OnComplete(scheduleDispose);

        _teletype.play(achievement.getString("comment"));
        SoundPlayer.PlaySound("crankChime");

        return this;
    }

    /// <summary>
    /// AchievementClaimer's claim view: the toast of the group holding the achievement. While
    /// AchievementChecker.ShowToast is off, or no group holds it, nothing shows and afterClaim runs
    /// at once.
    /// </summary>
    public MonoBehaviour make(int typeId, Action afterClaim)
    {
        if (AchievementChecker.ShowToast)
        {
            foreach (TypeRow group in TypeSelect.Select("achievement_groups"))
            {
                // The ids are matched as exact strings against typeId's decimal text. The first
                // group holding the id wins.
                int index = Array.IndexOf(group.getString("achievements").Split(','), typeId.ToString());
                if (index >= 0) return make(group.id, index, afterClaim);
            }
        }
        // Unity's Destroy is deferred to the end of the frame, so afterClaim runs and this is
        // returned while the object still exists.
        Destroy(gameObject);
        afterClaim();
        return this;
    }

    public void tapAchievement()
    {
        SoundPlayer.PlaySound("buttonPop");
        // The achievements modal takes category minus one.
        ModalAchievements.Make(_category - 1);
        dispose();
    }

    void scheduleDispose()
    {
        Game.Singleton.DelayedCallback(dispose, 5);
    }

    void dispose()
    {
        if(!_disposed)
        {
            _disposed = true;
            _toast.transform.DOLocalMoveY(-500, 0.5f).SetRelative().OnComplete(close);
        }
    }

    void close()
    {
        if(_onFinish != null) _onFinish();
        GameObject.Destroy(gameObject);
    }
}
