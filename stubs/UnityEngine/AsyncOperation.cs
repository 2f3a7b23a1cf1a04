// Stand-in for Unity's UnityEngine.AsyncOperation (not Unity): finished by the engine loop a frame after it starts.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> m_completed;
        public bool isDone { get; private set; }
        public float progress { get; private set; }
        public bool allowSceneActivation { get; set; } = true;
        internal void SetProgress(float p) { progress = p; }
        internal void Complete()
        {
            if (isDone) return;
            isDone = true;
            progress = 1f;
            var c = m_completed; m_completed = null;
            try { c?.Invoke(this); } catch (Exception e) { Engine.ReportException(e); }
        }
    }
}
