/*
 * Shows an incoming-call prompt that rings on a loop until it is tapped. Make creates the prefab,
 * and make stores the row, blocks the button, slides the view in and schedules the first ring at 2
 * s. Each ring enables the button, shakes and grows the phone, steps through sprite frames and
 * reschedules itself every 3 s. Tapping sets _pickedUp, opens the call modal with the stored row
 * and destroys the alert.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Ralnorex.Paradigm;
using Ralnorex.PromiseFulfiller;

public class SharedCallAlert : MonoBehaviour, ParadigmMLTriggerable.IParadigmMLTriggerable
{

    // ~~~~~~~~
    // static
    
    public static void Make (TypeRow row)
    {
    
        // create prefab name
        GameObject guy = Helpers.create("shared/sharedCallAlert");
    
        // hand off
        guy.GetComponent<SharedCallAlert>().make(row);


    }
    

    // ~~~~~~~~
    // members
    
    #pragma warning disable 0649    // since the below members are always null
    
    [SerializeField]
    private Button                      _button;
    
    [SerializeField]
    private SpriteList                  _spriteList;
    
    [SerializeField]
    private Image                       _phone;
    
    #pragma warning restore 0649

    private TypeRow                     _row;
    
    
    // ~~~~~~~~
    // implement
    
    public void make(TypeRow row)
    {
        _row = row;
        
        // view
        
        // interateable
        _button.interactable = false;

        // play sound
        Game.Singleton.DelayedCallback(ring, 2f);

        // view
        transform.SetCanvasLayer(CanvasManager.Layer.UI);
        
        // move up
        transform.GetChild(0).DOLocalMoveY(-300,.5f).From();
        
    }
    
    
    // ~~~~~~~~
    // action

    bool _pickedUp = false;

    public void tapPickUp()
    {
        _pickedUp = true;

        ModalCall.Make(_row);
        Destroy(gameObject);
    }
    
    
    // ~~~~~~~~
    // anim
    
    void ring()
    {
        // Every delayed step checks _pickedUp first, so a ring, frame or scale callback that fires
        // after pick-up does nothing, and the ring loop stops.
        if (_pickedUp)
            return;
            
        _button.interactable = true;
            
        // sound
        SoundPlayer.PlaySound("phoneRing");
        
        // shake
        _phone.transform.DOShakePosition(.9f, 50, 30);
        
        // shake
        _phone.transform.DOShakeRotation(.9f, 30, 30);
                
        // grow
        _phone.transform.DOScale(1.35f, .8f).SetEase(Ease.OutQuad).OnComplete(delegate {
        
            if (_pickedUp)
                return;
        
            // The grow to 1.35 settles back to 1.2 over 0.2 s, and nothing returns it to 1, so the
            // phone stays slightly enlarged between rings.
            _phone.transform.DOScale(1.2f, .2f).SetEase(Ease.InQuad);
        });
        
        
        // frame two
        _phone.sprite = _spriteList.sprites[1].sprite;
        
        // frame two
        Game.Singleton.DelayedCallback(delegate {
        
            if(_pickedUp)
                return;
                
            // Frames run 1 at once, then 2 at 0.4 s, then back to 0 at 0.85 s, so the sprite list
            // needs at least three entries.
            _phone.sprite = _spriteList.sprites[2].sprite;
        }, .4f);

        // frame three
        Game.Singleton.DelayedCallback(delegate {
        
            if(_pickedUp)
                return;
                            
            _phone.sprite = _spriteList.sprites[0].sprite;
        }, .85f);

        // repeat
        Game.Singleton.DelayedCallback(ring, 3f);
        
    }
    
}
