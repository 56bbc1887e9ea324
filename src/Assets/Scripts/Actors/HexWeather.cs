/*
 * Holds the settings for a weather particle effect: material, sprite, sorting, grid size, a wind
 * obstruction layer mask, two distance values, and a block of particle and wind parameters for
 * each of three severities. Callers turn a Severity into its parameter block through
 * GetSettingsForSeverity.
 */
using UnityEngine;

namespace SOLNEVO
{
    [CreateAssetMenu(menuName = "Hex/Weather")]
    public class HexWeather : ScriptableObject
    {
        public enum Severity { None, Low, Medium, High }
        
        public string weatherName;
        public Material particleMaterial;
        public Sprite particleSprite; 
        public string sortingLayerName;
        public int sortingOrder;
        public float pixelGridSize;
        public LayerMask windObstructionMask;
        
        // LOD distance settings
        public float nearDistance;
        public float farDistance;

        // Severity-based settings
        public SeveritySettings lowSeveritySettings;
        public SeveritySettings mediumSeveritySettings;
        public SeveritySettings highSeveritySettings;

        /// <summary>
        /// This is one severity's full parameter set. Each field is plain serialized data, and the
        /// lifetime, speed and size fields each come as a min and max pair.
        /// </summary>
        [System.Serializable]
        public class SeveritySettings
        {
            public float minLifetime;
            public float maxLifetime;
            public float minSpeed;
            public float maxSpeed;
            public float minSize;
            public float maxSize;
            public Color startColor;
            public float emissionRatePerHex;
            public bool noiseEnabled;
            public float noiseStrength;
            public float noiseFrequency;
            public float noiseScrollSpeed;
            public ParticleSystemNoiseQuality noiseQuality;
            public Vector3 baseWindDirection;
            public float windFrequency;
            public float windTurbulence;
            public float windIncreaseIntervalMin;
            public float windIncreaseIntervalMax;
            public float windIncreaseStrength;
            public float zVelocityNoiseAmplitude;
            public float zVelocityNoiseFrequency;
            public float lodEmissionRateMultiplier;
            public float lodStartSpeedMultiplier;
            public float windGustAffectedPercentage;
            public float windGustFrequencyMin;
            public float windGustFrequencyMax;
            public float windGustStrengthMultiplier;
            public float windGustDuration;
        }

        // Helper method to get settings based on severity
        public SeveritySettings GetSettingsForSeverity(Severity severity)
        {
            // Severity.None, like any value outside Low, Medium and High, has no settings block
            // and returns null, so callers must treat null as no weather.
            switch (severity)
            {
                case Severity.Low: return lowSeveritySettings;
                case Severity.Medium: return mediumSeveritySettings;
                case Severity.High: return highSeveritySettings;
                default: return null;
            }
        }
    }
}
