/*
 * Bursts ten copies of a sprite outward from a start point on the top-most canvas layer, then
 * pulls each one into a target transform. Each ESParticle runs its own sequence: a fly-out, then a
 * curved shrinking flight to the target, then a punch of the target's scale. When that finishes,
 * it resets the target, plays a pop sound and destroys itself. The constructor also plays one coin
 * sound for the whole burst.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class ExplodeAndSuck : MonoBehaviour
{
    int _particleNumber = 10;

    public class ESParticle
    {
        GameObject _particle;
        Transform _targetLocation;

        public ESParticle(string flat, Vector3 startLocation, Transform targetLocation)
        {
            _targetLocation = targetLocation;
            var s = Helpers.create<Sprite>(flat);

            _particle = Helpers.create("etc/explodeAndSuck");
            _particle.GetComponent<Image>().sprite = s;
            _particle.transform.position = startLocation;
            // SetParent keeps the world position set just above, so the particle starts at
            // startLocation on the new layer.
            _particle.transform.SetParent(CanvasManager.GetLayer(CanvasManager.Layer.TopMost));
            _particle.transform.localScale = Vector3.one;

            var seq = DOTween.Sequence();
            seq.Pause();


            float baseTime = 0.8f;
            seq.Append(_particle.transform.DOLocalMove
                (new Vector3(Random.Range(-500, 500), Random.Range(-500, 500)), baseTime).SetRelative(true).
                    SetEase(Ease.OutCubic));

            baseTime = Random.Range(0.4f, 0.6f);
            // The target's position is read when the sequence is built, so a target that moves
            // later is not followed. Easing X with OutCubic and Y linearly bends the path into a
            // curve.
            seq.Append(_particle.transform.DOMoveX(_targetLocation.position.x, baseTime).SetRelative(false).
                SetEase(Ease.OutCubic));
            seq.Join(_particle.transform.DOMoveY(_targetLocation.position.y, baseTime).SetRelative(false).
                SetEase(Ease.Linear));

            seq.Join(_particle.transform.DOScale(0, baseTime).SetEase(Ease.InCubic));

            seq.Append(_targetLocation.gameObject.transform.DOPunchScale(Vector3.one * 0.2f, 0.2f, 1, 1));

            seq.OnComplete(finish);

            seq.Play();
        }

        private void finish()
        {
            // All ten particles punch the same target, so each one restores its scale to one when
            // it finishes.
            _targetLocation.transform.localScale = Vector3.one;
            SoundPlayer.PlaySound("buttonPop", null, 0.3f);
            GameObject.Destroy(_particle);
        }
    }

    public ExplodeAndSuck(string flat, Vector3 startLocation, Transform targetLocation)
    {
        for(int i = 0; i < _particleNumber; i++)
        {
            new ESParticle(flat, startLocation, targetLocation);
        }

        SoundPlayer.PlaySound("coinDrop2Tone");
    }
}
