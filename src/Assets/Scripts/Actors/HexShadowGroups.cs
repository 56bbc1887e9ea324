/*
 * Defines named shadow groups and turns a group index into bit masks for casting and receiving
 * shadows. It is loaded lazily as a single shared asset through Instance, and ShadowGroupNames
 * lists the groups in index order.
 */
using System;
using System.Linq;
using UnityEngine;

namespace SOLNEVO
{
    [CreateAssetMenu(menuName = "Hex/Config/ShadowGroups")]
    public class HexShadowGroups : ScriptableObject
    {
        [Serializable]
        public class ShadowGroup
        {
            [SerializeField] private string _name;
            [SerializeField] private bool _castShadow = true;
            [SerializeField] private int _receiveShadowMask;

            public string Name => _name;
            public bool CastShadow => _castShadow;
            public int ReceiveShadowMask => _receiveShadowMask;
        }
        
        private static HexShadowGroups _instance;
        public static HexShadowGroups Instance
        {
            get
            {
                // This caches the first HexShadowGroups found in any Resources folder. Having none
                // makes the [0] index throw.
                if(_instance == null)
                    _instance = Resources.LoadAll<HexShadowGroups>("")[0];
                return _instance;
            }
        }

        [SerializeField] private ShadowGroup[] _shadowGroups;

        public string[] ShadowGroupNames => _shadowGroups.Select(s => s.Name).ToArray();
        
        /// <summary>
        /// A group's cast bit is its index. For example, group 3 gives 1 &lt;&lt; 3 = 8, and a
        /// group with casting turned off gives 0. Indices of 31 or more fall outside an int's bits.
        /// </summary>
        public int GetCastShadowMask(int shadowGroup)
        {
            if (!_shadowGroups[shadowGroup].CastShadow)
                return 0;
            
            return 1 << shadowGroup;
        }

        public int GetReceiveShadowMask(int shadowGroup)
        {
            int shadowMask = _shadowGroups[shadowGroup].ReceiveShadowMask;
            // Any negative stored mask is widened to int.MaxValue, which sets bits 0–30, so the
            // group receives shadows from every group that can cast.
            if (shadowMask < 0)
                return int.MaxValue;
            return shadowMask;
        }
    }
}
