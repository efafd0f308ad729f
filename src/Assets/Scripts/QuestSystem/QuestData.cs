using UnityEngine;

namespace QuestSystem
{
    /// <summary>
    /// ScriptableObject с данными квеста
    /// </summary>
    [CreateAssetMenu(fileName = "NewQuest", menuName = "QuestSystem/Quest Data")]
    public class QuestData : ScriptableObject
    {
        [Header("Quest Info")]
        [SerializeField] private string _questId;
        [SerializeField] private string _questTitle;
        [TextArea(3, 10)]
        [SerializeField] private string _questDescription;
        
        [Header("Quest Target")]
        [SerializeField] private Transform _targetTransform;
        [SerializeField] private Vector3 _targetPosition;
        [SerializeField] private float _completionRadius = 2f;
        [SerializeField] private bool _useCoordinates;
        
        [Header("Quest Settings")]
        [SerializeField] private bool _autoCompleteOnReach = true;

        public string QuestId => _questId;
        public string QuestTitle => _questTitle;
        public string QuestDescription => _questDescription;
        public Transform TargetTransform => _targetTransform;
        public Vector3 TargetPosition => _useCoordinates || _targetTransform == null ? _targetPosition : _targetTransform.position;
        public float CompletionRadius => _completionRadius;
        public bool AutoCompleteOnReach => _autoCompleteOnReach;

        public Vector3 GetTargetPosition()
        {
            if (_useCoordinates)
            {
                return _targetPosition;
            }
            
            return _targetTransform != null ? _targetTransform.position : _targetPosition;
        }

        public bool IsAtTarget(Vector3 playerPosition)
        {
            return Vector3.Distance(playerPosition, GetTargetPosition()) <= _completionRadius;
        }
    }
}
