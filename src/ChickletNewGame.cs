/*
 * Offers the new-game button for profile 1, shown only while the profile owns fewer games than
 * both its max_games and the number of game types. updateVisibility recomputes the count, the
 * visibility and the next game's cost on Awake, on each added game row and on each profile row
 * update. While shown, Update dispatches progress toward that cost. A tap opens the new-game modal
 * or, when the game is unaffordable, a confirm that leads to the shop.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Ralnorex.Paradigm;
using static Ralnorex.Paradigm.TypeSelect;


public class ChickletNewGame : MonoChicklet {

    [SerializeField]
    public Button _makeGameButton;
    [SerializeField]
    public SpriteList _makeGameSprites;
    
    private int _profileId = 1;
    private bool _active;
    private int _gameCount;
    private CostML<BigInteger> _gameCost;
    private string _target;
    private Dictionary<string, object> _progressData = new Dictionary<string, object>();
    private TieIn.DataSource _datasource;
    private bool _listeners;
    private float _progress;
    private int _progressValid;


    void Awake() {
        updateVisibility();
        // The handlers stay subscribed while the object is inactive, so updateVisibility can show
        // it again after hiding it.
        if (!_listeners) {
            _listeners = true;
            Game.Me["profiles"][_profileId].onUpdate += profileRowUpdate;
            Game.Me["games"].onAdd += gameAdded;
        }
    }

    public override void OnDestroy() {
        Game.Me["profiles"][_profileId].onUpdate -= profileRowUpdate;
        Game.Me["games"].onAdd -= gameAdded;
        base.OnDestroy();
    }

    public void tapMakeGame() {
        if (_gameCost.canAfford) {
            ModalNewGame.Make(_profileId);
        }
        else {
            ModalConfirm.Make(Stringuistics.Get("ChickletNewGame", "iap_new_game"), _gameCost, () => { ModalShop.Make(_profileId); }, ModalConfirm.CostFormat.NumberToHumanNoBalance);
        }
    }

    void gameAdded(ParadigmRow row) {
		updateVisibility();
    }

    void profileRowUpdate(ParadigmRow row) {
        updateVisibility();
    }

    void updateVisibility() {
        _gameCount = Game.Me["games"].where("profile_id", "=", _profileId).count;
        // With max_games 3 and 5 game types, 2 owned games keep it shown and 3 hide it.
        _active = _gameCount < Game.Me["profiles"][_profileId].getInt("max_games") && Select("games").count > _gameCount;
        // The next game is priced from studio 1's cost_func at level count + 1, e.g. level 3 with
        // two games owned.
        _gameCost = Select("studios", 1).getCostML<BigInteger>("cost_func", _gameCount+1, profileId: _profileId);
        _target = Helpers.NumberToHuman(_gameCost.absoluteTarget.ToString(), Helpers.NumberToHumanFormat.Standard, 60, 3);
        // The data source wraps _progressData, so Update's writes to _progressData appear in the
        // data source without making a new one.
        _datasource = new TieIn.DataSource(_progressData);
        gameObject.SetActive(_active);
       
    }

    void updateMakeGameButton (float progress) {
        if (progress >= 1) {
            // Sprite 1 shows once progress reaches 1, sprite 0 otherwise.
            if (_makeGameButton.image.sprite != _makeGameSprites.sprites[1].sprite) {
                _makeGameButton.image.sprite = _makeGameSprites.sprites[1].sprite;
            }
        }
        else {
            if (_makeGameButton.image.sprite != _makeGameSprites.sprites[0].sprite) {
                _makeGameButton.image.sprite = _makeGameSprites.sprites[0].sprite;
            }
        }
    }

    public override void Update() {
        base.Update();
        if (_active) {
            // Progress is read once per ten frames: the counter is reset to 10 and loses one each
            // frame, reaching 0 again on the tenth.
            if (_progressValid <= 0) {
                _progress = _gameCost.percentProgress;
                _progressValid = 10;
                updateMakeGameButton(_progress);
            }
            _progressValid--;
            _progressData["progress"] = _progress;
            _progressData["ready"] = _progress >= 1;
            _progressData["target"] = _target;
            GetComponent<TieInDispatcher>().dispatch(_datasource);
        } 
        
    }

}
