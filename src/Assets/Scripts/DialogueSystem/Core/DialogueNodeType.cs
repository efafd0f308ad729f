namespace DialogueSystem.Core
{
    /// <summary>
    /// Тип узла диалога
    /// </summary>
    public enum DialogueNodeType
    {
        /// <summary>
        /// Implicit values 0, 1, 2; reordering changes what serialized data means.
        /// </summary>
        Message,
        Choice,
        End,
    }
}
