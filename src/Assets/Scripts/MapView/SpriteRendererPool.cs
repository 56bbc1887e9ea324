/*
 * Lazily creates one hidden host object that pools SpriteRenderer objects for reuse. The first Get
 * builds the host, whose Awake sets up the pool, and then hands out renderers. Pooled objects are
 * children of the host and are active only while taken. Release resets the rotation and hands a
 * renderer back, deactivating it.
 */
using UnityEngine;
using UnityEngine.Pool;

namespace SOLNEVO
{
    public class SpriteRendererPool : MonoBehaviour
    {
        /// <summary>
        /// Set only by Get, so Release expects at least one earlier Get.
        /// </summary>
        private static SpriteRendererPool _instance;
        private const int POOL_SIZE = 20;

        private IObjectPool<SpriteRenderer> _pool;

        private void Awake() {
            // Collection check is on, so releasing a renderer already in the pool throws. The
            // default capacity is 20. Past 10000 stored items, released renderers are destroyed
            // through OnDestroyPoolObject.
            _pool = new ObjectPool<SpriteRenderer>(
                CreatePooledItem,
                OnTakeFromPool,
                OnReturnedToPool,
                OnDestroyPoolObject,
                true,
                POOL_SIZE,
                10000
                );
        }
        
        public static SpriteRenderer Get() {
            if (_instance == null) {
                // AddComponent on an active object runs Awake at once, so the pool exists by the
                // next line.
                _instance = new GameObject(nameof(SpriteRendererPool))
                    .AddComponent<SpriteRendererPool>();
            }
            return _instance._pool.Get();
        }
        
        public static void Release(SpriteRenderer renderer) {
            // Only rotation is reset here; sprite, position and other settings carry over to the
            // next user.
            renderer.transform.rotation = Quaternion.identity;
            _instance._pool.Release(renderer);
        }
        
        private SpriteRenderer CreatePooledItem() {
            return new GameObject() {
                transform = { parent = transform }
            }.AddComponent<SpriteRenderer>();
        }
        
        private void OnTakeFromPool(SpriteRenderer renderer) {
            renderer.gameObject.SetActive(true);
        }

        private void OnReturnedToPool(SpriteRenderer renderer) {
            renderer.gameObject.SetActive(false);
        }
        
        private void OnDestroyPoolObject(SpriteRenderer renderer) {
            Destroy(renderer.gameObject);
        }
    }
}
