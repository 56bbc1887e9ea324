/*
 * Pool of reusable AudioSource objects behind a lazily created singleton: the first Get adds the
 * pool component to a new GameObject, whose Awake builds the pool before Get takes from it. Taken
 * sources are activated, released ones deactivated, and all stay children of the pool object.
 */
using UnityEngine;
using UnityEngine.Pool;

namespace SOLNEVO
{
    public class AudioSourcePool : MonoBehaviour
    {
        private static AudioSourcePool _instance;
        private const int POOL_SIZE = 10;

        private IObjectPool<AudioSource> _pool;

        private void Awake() {
            // Collection check is on, so releasing a source twice throws; the pool starts with
            // capacity 10 and keeps at most 1000 idle sources, destroying extras.
            _pool = new ObjectPool<AudioSource>(
                CreatePooledItem,
                OnTakeFromPool,
                OnReturnedToPool,
                OnDestroyPoolObject,
                true,
                POOL_SIZE,
                1000
                );
        }

        public static AudioSource Get() {
            if (_instance == null) {
                _instance = new GameObject(nameof(AudioSourcePool))
                    .AddComponent<AudioSourcePool>();
            }
            return _instance._pool.Get();
        }

        /// <summary>
        /// Get must have run first, since only it creates the instance.
        /// </summary>
        public static void Release(AudioSource source) {
            _instance._pool.Release(source);
        }

        private AudioSource CreatePooledItem() {
            return new GameObject() {
                transform = { parent = transform }
            }.AddComponent<AudioSource>();
        }

        private void OnTakeFromPool(AudioSource source) {
            source.gameObject.SetActive(true);
        }

        private void OnReturnedToPool(AudioSource source) {
            source.gameObject.SetActive(false);
        }

        private void OnDestroyPoolObject(AudioSource source) {
            Destroy(source.gameObject);
        }
    }
}
