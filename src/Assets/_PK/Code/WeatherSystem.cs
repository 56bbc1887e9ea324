/*
 * Runs one particle system as a map-wide weather layer, reached through a static Instance.
 * SetWeather is the entry point: it stops the running effect, resolves SeveritySettings from the
 * HexWeather asset and writes them into the cached particle modules. It then centres and sizes a
 * box emitter over the strategic map, plays, and starts two coroutines: one slowly drifts
 * baseWindDirection and one periodically pushes random live particles. While settings are
 * non-null, Update recomputes wind velocity and distance-based LOD every frame, overwriting the
 * emission rate and start speed set at apply time. Emission rate and particle cap scale with the
 * hex count of the map GameClient reports.
 */
using System.Collections;
using SOLNEVO;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class WeatherSystem : MonoBehaviour
{
	public static WeatherSystem Instance { get; private set; }

	[Header("Map Reference")]
	[Tooltip("Reference to the HexMapView component for map bounds information.")]
	public HexMapView strategicMapView;

	// Komponentreferenser
	private ParticleSystem particleSystem;
	/// <summary>
	/// Unity's module structs act as handles on the particle system, so writes through these cached
	/// copies change the live system.
	/// </summary>
	private ParticleSystem.MainModule mainModule;
	public ParticleSystem.EmissionModule emissionModule;
	public ParticleSystem.ShapeModule shapeModule;
	public ParticleSystem.VelocityOverLifetimeModule velocityModule;
	public ParticleSystem.NoiseModule noiseModule;
	private ParticleSystemRenderer particleRenderer;

	// Interna states
	public HexWeather currentWeatherState { get; private set; }
	public HexWeather.Severity currentSeverity { get; private set; }
	/// <summary>
	/// Null means no active weather; Update, the wind helpers, the emission helpers and both
	/// coroutines check it and return early.
	/// </summary>
	private HexWeather.SeveritySettings currentSeveritySettings;
	/// <summary>
	/// Seeded from the settings in ApplyWeatherState, then changed in place by RandomWindChanges
	/// until the next apply.
	/// </summary>
	private Vector3 baseWindDirection;
	private Coroutine windChangeCoroutine;
	public Coroutine windGustCoroutine;

	/// <summary>
	/// Added to the base wind every frame; within this class it is only ever set to zero.
	/// </summary>
	private Vector3 temporaryWindAdjustment = Vector3.zero;

	/// <summary>
	/// Length of the occlusion raycast, and the divisor that turns hit distance into a 0 to 1 wind
	/// factor.
	/// </summary>
	const float WIND_OCCLUSION_DISTANCE = 10f;

	// --- Unity Metoder ---

	void Awake()
	{
		if (Instance != null && Instance != this)
		{
			// A duplicate removes its whole GameObject and returns before caching any components.
			Destroy(gameObject);
			return;
		}
		else
		{
			Instance = this;
		}

		particleSystem = GetComponent<ParticleSystem>();
		particleRenderer = GetComponent<ParticleSystemRenderer>();
		if (particleSystem == null || particleRenderer == null)
		{
			Debug.LogError("[WeatherSystem] Missing ParticleSystem or ParticleSystemRenderer component!", this);
			// Disabling the component stops Update from running.
			enabled = false;
			return;
		}

		// Cache module references
		mainModule = particleSystem.main;
		emissionModule = particleSystem.emission;
		shapeModule = particleSystem.shape;
		velocityModule = particleSystem.velocityOverLifetime;
		noiseModule = particleSystem.noise;

		// Stoppa systemet om det startade automatiskt
		particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
		StopWeatherCoroutines();
	}

	void Update()
	{
		// Kör inte uppdateringar om inget väder är valt
		if (currentWeatherState == null || currentSeverity == HexWeather.Severity.None || currentSeveritySettings == null)
		{
			return;
		}

		UpdateWindDirection();
		UpdateLOD();
	}

	// --- Offentliga API-metoder ---

	public void SetWeather(HexWeather state, HexWeather.Severity severity)
	{
		// Repeating the current pair returns here, so the running particles and coroutines are not
		// restarted.
		if (currentWeatherState == state && currentSeverity == severity)
		{
			return;
		}

		StopWeatherCoroutines();
		particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

		currentWeatherState = state;
		currentSeverity = severity;
		currentSeveritySettings = null;

		// Passing null or Severity.None leaves the system stopped and cleared with settings null,
		// which keeps Update idle.
		if (currentWeatherState != null && currentSeverity != HexWeather.Severity.None)
		{
			currentSeveritySettings = currentWeatherState.GetSettingsForSeverity(currentSeverity);
			if (currentSeveritySettings == null)
			{
				Debug.LogError($"[WeatherSystem] Failed to get SeveritySettings for {currentWeatherState.name} / {currentSeverity}. Weather cannot be applied.", this);
				particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear); // Se till att det är stoppat
				return; // Avbryt SetWeather
			}

			// Settings are applied and the emitter placed before Play, so the first particles
			// already use them.
			ApplyWeatherState();
			AdjustEmitterToMap();
			particleSystem.Play();

			// Both handles are kept so the next SetWeather or OnDestroy can stop them.
			windChangeCoroutine = StartCoroutine(RandomWindChanges());
			windGustCoroutine = StartCoroutine(WindGustRoutine());
		}
	}

	public void ToggleFeature(string featureName, bool isEnabled)
	{
		if (particleSystem == null)
		{
			return;
		}

		// Names are matched exactly, case included; any other string only logs a warning.
		switch (featureName)
		{
			case "Noise":
				if (noiseModule.enabled != isEnabled)
				{
					noiseModule.enabled = isEnabled;
				}
				break;

			case "VelocityOverLifetime":
				if (velocityModule.enabled != isEnabled)
				{
					velocityModule.enabled = isEnabled;
				}
				break;

			case "Emission":
				if (emissionModule.enabled != isEnabled)
				{
					emissionModule.enabled = isEnabled;
				}
				break;

			default:
				Debug.LogWarning($"[WeatherSystem] ToggleFeature: Unknown feature name '{featureName}'.", this);
				break;
		}
	}

	// --- Interna metoder ---
	private void ApplyWeatherState()
	{
		if (currentWeatherState == null || currentSeveritySettings == null || particleSystem == null)
		{
			return;
		}

		particleRenderer.material = currentWeatherState.particleMaterial;
		particleRenderer.sortingLayerName = currentWeatherState.sortingLayerName;
		particleRenderer.sortingOrder = currentWeatherState.sortingOrder;

		// Texture Sheet Animation
		var textureSheet = particleSystem.textureSheetAnimation;
		if (currentWeatherState.particleSprite != null)
		{
			textureSheet.enabled = true;
			textureSheet.mode = ParticleSystemAnimationMode.Sprites;
			// Removes the first sprite slot, if there is one, before appending the weather's
			// sprite, so a one-sprite sheet is replaced rather than grown.
			if (textureSheet.spriteCount > 0)
			{
				textureSheet.RemoveSprite(0);
			}
			textureSheet.AddSprite(currentWeatherState.particleSprite);
		}
		else
		{
			textureSheet.enabled = false;
		}

		// Main Module
		mainModule.duration = 5.0f;
		// A looping 5-second cycle keeps the system emitting until SetWeather stops it.
		mainModule.loop = true;
		mainModule.startLifetime = new ParticleSystem.MinMaxCurve(currentSeveritySettings.minLifetime, currentSeveritySettings.maxLifetime);
		mainModule.startSpeed = new ParticleSystem.MinMaxCurve(currentSeveritySettings.minSpeed, currentSeveritySettings.maxSpeed);
		mainModule.startSize = new ParticleSystem.MinMaxCurve(currentSeveritySettings.minSize, currentSeveritySettings.maxSize);
		mainModule.startColor = currentSeveritySettings.startColor;
		// Both the cap and the rate derive from the current map's hex count.
		mainModule.maxParticles = CalculateMaxParticles();
		emissionModule.rateOverTime = GetEmissionRateForMap();

		// --- ShapeModule ---
		shapeModule.shapeType = ParticleSystemShapeType.Box;

		// Velocity Over Lifetime
		velocityModule.enabled = true;

		// Noise
		noiseModule.enabled = currentSeveritySettings.noiseEnabled;
		// Noise parameters are written only when noise is enabled; otherwise the module keeps its
		// earlier values.
		if (noiseModule.enabled)
		{
			noiseModule.strength = currentSeveritySettings.noiseStrength;
			noiseModule.frequency = currentSeveritySettings.noiseFrequency;
			noiseModule.scrollSpeed = currentSeveritySettings.noiseScrollSpeed;
			noiseModule.quality = currentSeveritySettings.noiseQuality;
		}

		// Trails & Collision disabled
		var trails = particleSystem.trails; trails.enabled = false;
		var collision = particleSystem.collision; collision.enabled = false;

		// Wind setup
		baseWindDirection = currentSeveritySettings.baseWindDirection;
		// Resetting the wind here discards drift that RandomWindChanges built up under the
		// previous weather.
		temporaryWindAdjustment = Vector3.zero;
	}

	/// <summary>
	/// Emission grows linearly with hex count: a 20×15 map is 300 hexes, so 0.5 per hex gives 150
	/// particles per second. Without an initialized client or a positive size, it falls back to the
	/// per-hex rate alone.
	/// </summary>
	private float GetEmissionRateForMap()
	{
		if (currentSeveritySettings == null)
		{
			return 0f;
		}

		HexMap mapToUse = null;
		if (GameClient.Instance != null && GameClient.Instance.IsInitialized())
		{
			mapToUse = GameClient.Instance.GetHexMap();
		}

		if (mapToUse != null)
		{
			Vector2Int mapSizeInHexes = mapToUse.Size;
			if (mapSizeInHexes.x > 0 && mapSizeInHexes.y > 0)
			{
				float totalHexCount = mapSizeInHexes.x * mapSizeInHexes.y;
				return currentSeveritySettings.emissionRatePerHex * totalHexCount;
			}
			else
			{
				Debug.LogWarning($"[WeatherSystem] GetEmissionRateForMap - HexMap size is zero or negative ({mapSizeInHexes}). Using base rate per hex.", this);
				return currentSeveritySettings.emissionRatePerHex;
			}
		}
		else
		{
			return currentSeveritySettings.emissionRatePerHex; // Fallback
		}
	}

	/// <summary>
	/// Sizes the cap to about 1.5 lifetimes of emission: 150 per second with maxLifetime 4 gives
	/// 900, then it is clamped to 100–50000. Lifetimes under 0.1 count as 0.1, and 1000 is returned
	/// when there are no settings.
	/// </summary>
	private int CalculateMaxParticles()
	{
		if (currentSeveritySettings == null) return 1000;
		float currentEmissionRate = GetEmissionRateForMap();
		float lifetime = currentSeveritySettings.maxLifetime > 0.1f ? currentSeveritySettings.maxLifetime : 0.1f;
		return Mathf.Clamp(Mathf.CeilToInt(currentEmissionRate * lifetime * 1.5f), 100, 50000);
	}

	private void StopWeatherCoroutines()
	{
		if (windChangeCoroutine != null)
		{
			StopCoroutine(windChangeCoroutine);
		}
		if (windGustCoroutine != null)
		{
			StopCoroutine(windGustCoroutine);
		}
		windChangeCoroutine = null;
		windGustCoroutine = null;
	}

	private void UpdateWindDirection()
	{
		if (currentSeveritySettings == null)
		{
			return;
		}

		Vector3 currentBaseWind = baseWindDirection + temporaryWindAdjustment;
		Vector3 calculatedWind = CalculateWindForce(currentBaseWind);
		calculatedWind = CalculateWindOcclusion(calculatedWind);

		// Wind reaches particles only on x and y; z gets a separate Perlin wobble between minus
		// and plus zVelocityNoiseAmplitude.
		velocityModule.x = calculatedWind.x;
		velocityModule.y = calculatedWind.y;

		float zNoise = Mathf.PerlinNoise(Time.time * currentSeveritySettings.zVelocityNoiseFrequency, 0f);
		velocityModule.z = new ParticleSystem.MinMaxCurve(Mathf.Lerp(-currentSeveritySettings.zVelocityNoiseAmplitude, currentSeveritySettings.zVelocityNoiseAmplitude, zNoise));
	}

	private Vector3 CalculateWindForce(Vector3 currentBaseWind)
	{
		if (currentSeveritySettings == null)
		{
			return Vector3.zero;
		}

		// Seamless Perlin Noise från [-1, 1]
		float noiseX = (Mathf.PerlinNoise(Time.time * currentSeveritySettings.windFrequency, 100.5f) - 0.5f) * 2f;
		// Sampling the other noise axis at a fixed coordinate keeps Y's turbulence independent of
		// X's; both are scaled by windTurbulence.
		float noiseY = (Mathf.PerlinNoise(50.1f, Time.time * currentSeveritySettings.windFrequency) - 0.5f) * 2f;
		Vector3 noiseVector = new Vector3(noiseX * currentSeveritySettings.windTurbulence, noiseY * currentSeveritySettings.windTurbulence, 0f);
		return currentBaseWind + noiseVector;
	}

	private Vector3 CalculateWindOcclusion(Vector3 windToOcclude)
	{
		if (currentWeatherState == null || currentSeveritySettings == null || currentWeatherState.windObstructionMask == 0)
		{
			return windToOcclude;
		}

		// Casts from the emitter along the wind direction; a zero mask skips the cast altogether.
		RaycastHit2D hit = Physics2D.Raycast(transform.position, windToOcclude.normalized,
			WIND_OCCLUSION_DISTANCE, currentWeatherState.windObstructionMask);
		if (hit.collider != null)
		{
			// An obstacle 2.5 units away gives factor 0.25, keeping a quarter of the wind; a hit
			// at distance 0 stops the wind entirely.
			float occlusionFactor = Mathf.Clamp01(hit.distance / WIND_OCCLUSION_DISTANCE);
			return Vector3.Lerp(Vector3.zero, windToOcclude, occlusionFactor);
		}
		return windToOcclude;
	}

	/// <summary>
	/// Each cycle waits a random interval, then adds a random push, flattened to the xy plane, to
	/// the base wind; pushes accumulate until the next ApplyWeatherState.
	/// </summary>
	private IEnumerator RandomWindChanges()
	{
		while (true)
		{
			if (currentSeveritySettings == null) yield break;
			float waitTime = Random.Range(currentSeveritySettings.windIncreaseIntervalMin, currentSeveritySettings.windIncreaseIntervalMax);
			yield return new WaitForSeconds(waitTime);

			if (currentSeveritySettings == null) yield break;
			Vector3 randomPush = Random.insideUnitSphere * currentSeveritySettings.windIncreaseStrength;
			randomPush.z = 0;
			baseWindDirection += randomPush;
		}
	}

	private IEnumerator WindGustRoutine()
	{
		ParticleSystem.Particle[] particleBuffer = null;
		while (true)
		{
			if (currentSeveritySettings == null) yield break;

			// The buffer is reallocated only when the particle cap has grown past its length, so
			// it is reused across cycles.
			if (particleBuffer == null || particleBuffer.Length < mainModule.maxParticles)
			{
				particleBuffer = new ParticleSystem.Particle[mainModule.maxParticles];
			}

			float waitTime = Random.Range(currentSeveritySettings.windGustFrequencyMin, currentSeveritySettings.windGustFrequencyMax);
			yield return new WaitForSeconds(waitTime);

			if (currentSeveritySettings == null) yield break;
			int particleCount = particleSystem.GetParticles(particleBuffer);

			if (particleCount > 0)
			{
				// With 200 live particles and a 25 percent setting, 50 random picks are made;
				// indices can repeat, so one particle may receive several gusts.
				int numToAffect = Mathf.CeilToInt(particleCount * currentSeveritySettings.windGustAffectedPercentage / 100f);
				numToAffect = Mathf.Clamp(numToAffect, 0, particleCount);

				for (int i = 0; i < numToAffect; i++)
				{
					int randomIndex = Random.Range(0, particleCount);
					Vector3 gustDirection = Random.insideUnitSphere;
					// The z part is damped before normalizing, so gusts point mostly within the xy
					// plane.
					gustDirection.z *= 0.2f;
					gustDirection = gustDirection.normalized * currentSeveritySettings.windTurbulence * currentSeveritySettings.windGustStrengthMultiplier;
					particleBuffer[randomIndex].velocity += gustDirection;
				}
				// Writes the edited copies back; without this the velocity changes would be lost.
				particleSystem.SetParticles(particleBuffer, particleCount);
			}
			// This extra wait spaces one gust from the next, on top of the random interval.
			yield return new WaitForSeconds(currentSeveritySettings.windGustDuration);
		}
	}

	/// <summary>
	/// Blends from full settings at nearDistance to the LOD multipliers at farDistance. With near
	/// 10 and far 30, a camera 20 units away gives 0.5, so 150 per second with multiplier 0.2
	/// becomes 90. Runs every frame.
	/// </summary>
	private void UpdateLOD()
	{
		Camera mainCam = Camera.main;
		if (mainCam == null || currentWeatherState == null || currentSeveritySettings == null) return;

		float distanceToCamera = Vector3.Distance(mainCam.transform.position, transform.position);
		float distanceFactor = Mathf.InverseLerp(currentWeatherState.nearDistance, currentWeatherState.farDistance, distanceToCamera);
		distanceFactor = Mathf.Clamp01(distanceFactor);

		float originalEmission = GetEmissionRateForMap();
		emissionModule.rateOverTime = Mathf.Lerp(originalEmission, originalEmission * currentSeveritySettings.lodEmissionRateMultiplier, distanceFactor);

		float originalMinSpeed = currentSeveritySettings.minSpeed;
		float originalMaxSpeed = currentSeveritySettings.maxSpeed;
		mainModule.startSpeed = new ParticleSystem.MinMaxCurve(
			Mathf.Lerp(originalMinSpeed, originalMinSpeed * currentSeveritySettings.lodStartSpeedMultiplier, distanceFactor),
			Mathf.Lerp(originalMaxSpeed, originalMaxSpeed * currentSeveritySettings.lodStartSpeedMultiplier, distanceFactor)
		);
	}

	/// <summary>
	/// Centres the emitter on the map view's renderer bounds, halfway along z towards the camera:
	/// with the camera at z -10, the emitter sits at -5.
	/// </summary>
	private void AdjustEmitterToMap()
	{
		if (strategicMapView == null)
		{
			Debug.LogError("[WeatherSystem] AdjustEmitterToMap - strategicMapView is NULL. Cannot position emitter.", this);
			return;
		}

		Bounds visualBounds = strategicMapView.GetRendererBounds();
		if (visualBounds.size == Vector3.zero)
		{
			Debug.LogWarning("[WeatherSystem] AdjustEmitterToMap - strategicMapView bounds size is zero. Map might not be ready or visible. Emitter position/scale may be incorrect.", this);
		}

		Camera mainCam = Camera.main;
		float cameraDistance = mainCam != null ? mainCam.transform.position.z : -10f;

		if (mainCam == null)
		{
			Debug.LogWarning("[WeatherSystem] AdjustEmitterToMap - Camera.main is NULL! Using default Z distance for emitter.", this);
		}

		// Position emitter
		Vector3 emitterPos = new Vector3(visualBounds.center.x, visualBounds.center.y, cameraDistance / 2f);
		transform.position = emitterPos;

		// Shape config
		Vector3 scale;
		HexMap mapToUse = null;
		if (GameClient.Instance != null && GameClient.Instance.IsInitialized())
		{
			mapToUse = GameClient.Instance.GetHexMap();
		}

		// With a valid map the box is sized in hex counts, so 20×15 hexes give a 20 by 15 box;
		// otherwise it takes the renderer bounds' world size.
		if (mapToUse != null && mapToUse.Size.x > 0 && mapToUse.Size.y > 0)
		{
			const float VISUAL_PADDING_MULTIPLIER = 1f;
			float extendedWidth = mapToUse.Size.x * VISUAL_PADDING_MULTIPLIER;
			float extendedHeight = mapToUse.Size.y * VISUAL_PADDING_MULTIPLIER;
			scale = new Vector3(extendedWidth, extendedHeight, 1f);
		}
		else
		{
			scale = new Vector3(visualBounds.size.x, visualBounds.size.y, 1f);
			if (mapToUse != null)
			{
				Debug.LogWarning($"[WeatherSystem] AdjustEmitterToMap - HexMap size is zero or negative ({mapToUse.Size}). Using strategicMapView bounds for shape scale.", this);
			}
		}
		shapeModule.shapeType = ParticleSystemShapeType.Box;
		shapeModule.scale = scale;
		shapeModule.position = Vector3.zero;
		// Rotation is reset so the box lies axis-aligned with the map.
		transform.rotation = Quaternion.identity;
	}
}
