/*
 * Pushes a set of rigidbodies with periodic wind gusts. Start fills AffectedRigidbodies from a tag
 * search and a sphere overlap, skipping duplicates, then launches WindCycle. WindCycle waits a
 * fixed or random interval and starts a TriggerGust coroutine after each wait. A gust picks a
 * direction and force once, then applies an impulse every frame whose strength follows a half sine
 * over GustDuration. SetWindActive, TriggerManualGust and OnDestroy steer the cycle through the
 * _isWindActive flag and the stored coroutine handle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WindController : MonoBehaviour
{
    [Header("Настройки ветра")]
    [Tooltip("Интервал между порывами ветра (секунды)")]
    [Range(0.5f, 30f)]
    public float WindInterval = 3f;
    
    [Tooltip("Минимальный интервал (для случайности)")]
    [Range(0.1f, 10f)]
    public float MinIntervalRandom = 1f;
    
    [Tooltip("Максимальный интервал (для случайности)")]
    [Range(0.1f, 10f)]
    public float MaxIntervalRandom = 5f;
    
    [Tooltip("Использовать случайный интервал")]
    public bool UseRandomInterval = true;
    
    [Header("Направление ветра")]
    [Tooltip("Направление ветра (в локальных координатах)")]
    public Vector3 WindDirection = Vector3.forward;
    
    [Tooltip("Использовать случайное направление в плоскости XZ")]
    public bool UseRandomDirection = false;
    
    [Tooltip("Разброс направления (градусы)")]
    [Range(0f, 180f)]
    public float DirectionSpread = 45f;
    
    [Header("Сила ветра")]
    [Tooltip("Минимальная сила ветра")]
    [Range(0f, 100f)]
    public float MinWindForce = 5f;
    
    [Tooltip("Максимальная сила ветра")]
    [Range(0f, 100f)]
    public float MaxWindForce = 20f;
    
    [Tooltip("Длительность порыва ветра (секунды)")]
    [Range(0.1f, 5f)]
    public float GustDuration = 0.5f;
    
    [Header("Объекты")]
    [Tooltip("Список Rigidbody для воздействия")]
    public List<Rigidbody> AffectedRigidbodies = new List<Rigidbody>();
    
    [Tooltip("Тег для поиска объектов")]
    public string ObjectsTag = "WindAffected";
    
    [Tooltip("Использовать тег для поиска объектов")]
    public bool UseTagToFindObjects = false;
    
    [Tooltip("Искать объекты в радиусе")]
    public bool UseRadiusSearch = false;
    
    [Tooltip("Радиус поиска объектов")]
    [Range(1f, 1000f)]
    public float SearchRadius = 50f;
    
    [Header("Визуализация")]
    [Tooltip("Показывать направление ветра в редакторе")]
    public bool ShowWindGizmos = true;
    
    [Tooltip("Цвет гизмо")]
    public Color GizmoColor = Color.cyan;
    
    private Coroutine _windCoroutine;
    /// <summary>
    /// Shared by all running gusts: a newer gust overwrites these fields, and any gust still
    /// running then uses the new values too.
    /// </summary>
    private Vector3 _currentWindDirection;
    private float _currentWindForce;
    /// <summary>
    /// Set by each gust when it begins and cleared by whichever gust finishes, even if another is
    /// still running.
    /// </summary>
    private bool _isGusting;
    private bool _isWindActive = true;
    
    private void Start()
    {
        if (UseTagToFindObjects && !string.IsNullOrEmpty(ObjectsTag))
        {
            GameObject[] objectsWithTag = GameObject.FindGameObjectsWithTag(ObjectsTag);
            foreach (var obj in objectsWithTag)
            {
                Rigidbody rb = obj.GetComponent<Rigidbody>();
                if (rb != null && !AffectedRigidbodies.Contains(rb))
                {
                    AffectedRigidbodies.Add(rb);
                }
            }
        }
        
        if (UseRadiusSearch)
        {
            // Only rigidbodies on colliders inside SearchRadius of this position at Start are
            // added; objects that arrive later need AddAffectedRigidbody.
            Collider[] colliders = Physics.OverlapSphere(transform.position, SearchRadius);
            foreach (var col in colliders)
            {
                Rigidbody rb = col.GetComponent<Rigidbody>();
                if (rb != null && !AffectedRigidbodies.Contains(rb))
                {
                    AffectedRigidbodies.Add(rb);
                }
            }
        }
        
        if (WindInterval > 0)
        {
            _windCoroutine = StartCoroutine(WindCycle());
        }
    }
    
    private void OnDrawGizmos()
    {
        if (!ShowWindGizmos) return;
        
        Gizmos.color = GizmoColor;
        Gizmos.DrawRay(transform.position, WindDirection.normalized * 2f);
        
        if (_isGusting)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawRay(transform.position, _currentWindDirection * _currentWindForce / 10f);
        }
    }
    
    private IEnumerator WindCycle()
    {
        // The flag is checked only before each wait, so clearing it during a wait still lets that
        // wait's gust fire before the loop ends.
        while (_isWindActive)
        {
            // Random.Range with floats includes both ends, giving 1 to 5 seconds with the
            // defaults.
            float interval = UseRandomInterval 
                ? Random.Range(MinIntervalRandom, MaxIntervalRandom)
                : WindInterval;
            
            yield return new WaitForSeconds(interval);
            
            // Each gust runs as its own coroutine, so a gust longer than the next interval
            // overlaps the following one.
            StartCoroutine(TriggerGust());
        }
    }
    
    private IEnumerator TriggerGust()
    {
        _isGusting = true;
        
        _currentWindDirection = CalculateWindDirection();
        _currentWindForce = Random.Range(MinWindForce, MaxWindForce);
        
        float elapsed = 0f;
        
        while (elapsed < GustDuration)
        {
            elapsed += Time.deltaTime;
            // Half sine: 0 at the start, 1 at the midpoint and back to 0 at the end. With
            // GustDuration 0.5, the peak falls at 0.25 s.
            float strength = Mathf.Sin((elapsed / GustDuration) * Mathf.PI);
            
            ApplyWindForce(_currentWindDirection, _currentWindForce * strength);
            
            yield return null;
        }
        
        _isGusting = false;
    }
    
    private Vector3 CalculateWindDirection()
    {
        if (UseRandomDirection)
        {
            float angle = Random.Range(0f, 360f);
            // Builds a unit vector in the XZ plane from the random value; the spread below then
            // rotates it about the up axis.
            Vector3 baseDirection = new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle)).normalized;
            
            if (DirectionSpread > 0)
            {
                float spread = Random.Range(-DirectionSpread, DirectionSpread);
                return Quaternion.AngleAxis(spread, Vector3.up) * baseDirection;
            }
            
            return baseDirection;
        }
        
        // Returned in local space; ApplyWindForce converts it to world space with this transform.
        return WindDirection.normalized;
    }
    
    private void ApplyWindForce(Vector3 direction, float force)
    {
        // The direction is converted every frame, so rotating this object mid-gust turns the gust.
        Vector3 worldDirection = transform.TransformDirection(direction);
        
        foreach (Rigidbody rb in AffectedRigidbodies)
        {
            // Destroyed or inactive entries are skipped but stay in the list.
            if (rb != null && rb.gameObject.activeInHierarchy)
            {
                // Импульс силы за кадр: толчок не зависит от частоты кадров
                rb.AddForce(worldDirection * force * Time.deltaTime, ForceMode.Impulse);
            }
        }
    }
    
    public void SetWindActive(bool active)
    {
        bool wasActive = _isWindActive;
        _isWindActive = active;
        // Restarts the cycle only on an off-to-on change, and only if Start launched one; with a
        // null handle, no cycle is started here.
        if (active && !wasActive && _windCoroutine != null)
        {
            StopCoroutine(_windCoroutine);
            _windCoroutine = StartCoroutine(WindCycle());
        }
    }
    
    public void TriggerManualGust()
    {
        // Restarting resets the wait, so the next automatic gust comes a full interval after this
        // manual one.
        if (_windCoroutine != null)
        {
            StopCoroutine(_windCoroutine);
            _windCoroutine = StartCoroutine(WindCycle());
        }
        // Fires even when wind is inactive or no cycle exists.
        StartCoroutine(TriggerGust());
    }
    
    public void AddAffectedRigidbody(Rigidbody rb)
    {
        if (rb != null && !AffectedRigidbodies.Contains(rb))
        {
            AffectedRigidbodies.Add(rb);
        }
    }
    
    public void RemoveAffectedRigidbody(Rigidbody rb)
    {
        if (rb != null && AffectedRigidbodies.Contains(rb))
        {
            AffectedRigidbodies.Remove(rb);
        }
    }
    
    public void ClearAffectedRigidbodies()
    {
        AffectedRigidbodies.Clear();
    }
    
    private void OnDestroy()
    {
        _isWindActive = false;
        if (_windCoroutine != null)
        {
            StopCoroutine(_windCoroutine);
        }
    }
}
