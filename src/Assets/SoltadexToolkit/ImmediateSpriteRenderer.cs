/*
 * Offers immediate-mode sprite drawing: each DrawSprite call places a pooled SpriteRenderer, and
 * the next Update of a hidden singleton returns it to the pool. The singleton is created on the
 * first draw. DefaultExecutionOrder(-100) runs its Update ahead of default-order scripts. Sprites
 * requested in one frame therefore show for that frame and are released at the start of the next,
 * so callers must draw again every frame.
 */
using System.Collections.Generic;
using UnityEngine;


namespace SOLNEVO
{
    [DefaultExecutionOrder(-100)]
    public class ImmediateSpriteRenderer : MonoBehaviour
    {
        private static ImmediateSpriteRenderer _instance;

        private List<SpriteRenderer> _activeRenderers = new List<SpriteRenderer>();

        public static void DrawSprite(Vector3 worldPosition, Sprite sprite, int sortingOrder)
        {
            DrawSprite(worldPosition, sprite, sortingOrder, Color.white);
        }

        public static void DrawSprite(Vector3 worldPosition, Sprite sprite, int sortingOrder, Color color)
        {
            // Unity's == also treats a destroyed component as null, so a new hidden host is
            // created if the old one was destroyed.
            if (_instance == null)
            {
                GameObject obj = new GameObject { hideFlags = HideFlags.HideInHierarchy };
                _instance = obj.AddComponent<ImmediateSpriteRenderer>();
            }

            SpriteRenderer spriteRenderer = SpriteRendererPool.Get();
            spriteRenderer.transform.position = worldPosition;
            spriteRenderer.sprite = sprite;
            spriteRenderer.sortingOrder = sortingOrder;
            spriteRenderer.color = color;

            // Adding to the list ties the renderer to this frame and lets the next Update release
            // it.
            _instance._activeRenderers.Add(spriteRenderer);
        }

        private void Update()
        {
            if(_activeRenderers.Count > 0)
            {
                foreach (var spriteRenderer in _activeRenderers)
                {
                    // Colour is reset to white before release because DrawSprite may have tinted
                    // it. Sprite, position and sorting order are set again on every DrawSprite.
                    spriteRenderer.color = Color.white;
                    SpriteRendererPool.Release(spriteRenderer);
                }

                _activeRenderers.Clear();
            }
        }
    }
}
