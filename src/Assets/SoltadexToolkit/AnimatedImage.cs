/*
 * Drives a UI Image through a sprite sequence. Initialize sets the frames and the rate, then shows
 * one still sprite for a single frame, starts a looping coroutine for several, or hides the image
 * when given none.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


namespace SOLNEVO
{
    public class AnimatedImage : MonoBehaviour
    {
        [SerializeField] private Image _image;

        private Sprite[] _sprites;
        private float _framesPerSecond;

        private Coroutine _switchCoroutine;

        private void Awake()
        {
            // The image stays hidden until Initialize supplies sprites, so no empty or stale
            // sprite shows first.
            _image.enabled = false;
        }

        public void Initialize(Sprite[] sprites, float framesPerSecond)
        {
            _sprites = sprites;
            _framesPerSecond = framesPerSecond;

            // Stops any earlier loop so that two coroutines never write to the same Image.
            if (_switchCoroutine != null)
                StopCoroutine(_switchCoroutine);

            if (_sprites != null && _sprites.Length > 0)
            {
                _image.enabled = true;

                if (_sprites.Length > 1)
                {
                    _switchCoroutine = StartCoroutine(SwitchCoroutine());
                }
                else
                {
                    _image.sprite = sprites[0];
                }
            }
            else
            {
                _image.enabled = false;
            }
        }

        private IEnumerator SwitchCoroutine()
        {
            int index = 0;

            while (true)
            {
                _image.sprite = _sprites[index];
                index = (index + 1) % _sprites.Length;

                // Each frame waits 1 / framesPerSecond seconds, so 12 fps waits about 0.083 s; a
                // rate of 0 gives an infinite wait and the first frame stays up.
                yield return new WaitForSeconds(1 / _framesPerSecond);
            }
        }
    }
}
