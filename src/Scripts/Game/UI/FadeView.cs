/*
 * Fades a sprite between clear and black with DOTween, ordered just above or below a canvas so it
 * covers or sits under the UI.
 */
using DG.Tweening;
using System;
using UnityEngine;

namespace SOLNEVO
{
	public class FadeView : MonoBehaviour
	{
		public static FadeView Instance => _instance;
		
		
		public void FadeOut( float time, float delay = 0, bool hideUI = true, Action callback = null )
		{
			// Completes any running fade first, so a new call starts from a settled sprite.
			_sprite.DOKill( true );
			_sprite.gameObject.SetActive( true );

			_sprite.color = Color.clear;
			// With canvas order 5, hideUI gives 6, otherwise 4.
			_sprite.sortingOrder = _canvas.sortingOrder + (hideUI ? 1 : -1);

			_sprite.DOFade( 1, time ).SetDelay( delay ).OnComplete( () => { callback?.Invoke(); } );
		}

		public void FadeIn( float time, float delay = 0, bool hideUI = true, Action callback = null )
		{
			_sprite.DOKill( true );
			_sprite.gameObject.SetActive( true );
			
			_sprite.color = Color.black;
			_sprite.sortingOrder = _canvas.sortingOrder + (hideUI ? 1 : -1);

			_sprite.DOFade( 0, time ).SetDelay( delay ).OnComplete( () =>
			{
				// Only the fade to clear hides the sprite afterwards; a fade to black stays shown.
				_sprite.gameObject.SetActive( false );
				callback?.Invoke();
			} );
		}
		
		
		private void Awake() => _instance = this;


		private static FadeView _instance;

		[SerializeField] private Canvas _canvas = null;
		[SerializeField] private SpriteRenderer _sprite = null;
	}
}
