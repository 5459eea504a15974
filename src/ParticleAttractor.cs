/*
 * Pulls the live particles of one particle system toward a world point, found by casting a ray
 * from a fixed screen position taken from a UI anchor. SetParticle binds the system, allocates the
 * particle buffer and stops emission. Awake turns the anchor into a screen point once. Each
 * LateUpdate then reads the particles, moves them and writes them back.
 */
using UnityEngine;
using UnityEngine.UI;

public class ParticleAttractor : MonoBehaviour
{
    public ParticleSystem AffectedParticles;
    public RectTransform ParticleAnchor;
    public float Speed = 5f;
    public LayerMask AttractionLayer;
    public CanvasScaler CanvasScaler;
    
    private Transform m_rTransform;
    private Vector3 m_vParticlesTarget = Vector3.zero;
    private Vector2 _point;
    /// <summary>
    /// Allocated once, sized from the first bound system's maxParticles, and reused by later
    /// SetParticle calls.
    /// </summary>
    private ParticleSystem.Particle[] m_rParticlesArray;
    private float _distance;
    private int m_iNumActiveParticles;

    private void Awake()
    {
        m_rTransform = transform;
        SetParticle(AffectedParticles);
        //init point of attraction
        _point = ParticleAnchor.pivot;
        // Pivot is a 0–1 fraction, so scaling by screen size gives pixels: pivot (0.5, 0.5) on
        // 1080x1920 gives (540, 960).
        _point.x *= Screen.width;
        _point.y *= Screen.height;
        _point += ParticleAnchor.anchoredPosition * GetScaleFactor();
    }

    private float GetScaleFactor()
    {
        Vector2 referenceResolution = CanvasScaler.referenceResolution;
        float scaleWidth = Screen.width / referenceResolution.x;
        float scaleHeight = Screen.height / referenceResolution.y;
        // Takes the larger ratio: reference 1080x1920 on a 2160x1920 screen gives 2 rather than 1.
        return scaleWidth > scaleHeight ? scaleWidth : scaleHeight;
    }

    // Update is called once per frame
    private void LateUpdate()
    {
        if (AffectedParticles != null && AffectedParticles.gameObject.activeSelf)
        {
            m_iNumActiveParticles = AffectedParticles.GetParticles(m_rParticlesArray);

            RaycastHit hit = Raycast(_point, AttractionLayer);
            m_vParticlesTarget = hit.point;

            // Particle positions live in the system's simulation space, so the world target is
            // shifted by that space's origin.
            switch (AffectedParticles.main.simulationSpace)
            {
                case ParticleSystemSimulationSpace.Local:
                    m_vParticlesTarget -= AffectedParticles.transform.position;
                    break;
                case ParticleSystemSimulationSpace.World:
                    break;
                case ParticleSystemSimulationSpace.Custom:
                    m_vParticlesTarget -= AffectedParticles.main.customSimulationSpace.position;
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }

            // Used as the Lerp fraction: with Speed 5 and a 0.02 s frame, each particle covers 10%
            // of its remaining gap, and values above 1 clamp so particles land on the target.
            _distance = Speed * Time.deltaTime;
            for (int i = 0; i < m_iNumActiveParticles; i++)
            {
                // Velocity is cleared so the particle system's own motion doesn't add to the
                // interpolation.
                m_rParticlesArray[i].velocity = Vector3.zero;
                m_rParticlesArray[i].position = Vector3.Lerp(m_rParticlesArray[i].position, m_vParticlesTarget, _distance);
            }

            AffectedParticles.SetParticles(m_rParticlesArray, m_iNumActiveParticles);

        }
    }

    public static RaycastHit Raycast(Vector3 screenPos, LayerMask layer)
    {
        RaycastHit hit;
        Ray ray = Camera.main.ScreenPointToRay(screenPos);
        Physics.Raycast(ray, out hit, 100f, layer);
        return hit;
    }

    public void SetParticle(ParticleSystem particle)
    {
        AffectedParticles = particle;
        if (AffectedParticles != null)
        {
            if (m_rParticlesArray == null)
            {
                m_rParticlesArray =  new ParticleSystem.Particle[AffectedParticles.main.maxParticles];
            }
            m_iNumActiveParticles = AffectedParticles.GetParticles(m_rParticlesArray);
            AffectedParticles.GetComponent<ParticleSystemRenderer>().maskInteraction = SpriteMaskInteraction.None;
            var emission = AffectedParticles.emission;
            // With emission off, only particles already alive are attracted.
            emission.enabled = false;
            _distance = 0f;
        }
    }
}
