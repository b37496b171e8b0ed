namespace ModSettings
{
    /// <summary>
    /// Edits arrive constantly while someone scans the page, so writing out on
    /// each one would hammer the disk for nothing. Changes seen merge and one
    /// write goes out a set interval after the first unsaved change.
    /// </summary>
    internal sealed class SaveSchedule
    {
        private readonly float _interval;
        private float _due;

        public SaveSchedule(float interval = 1f)
        {
            _interval = interval;
        }

        public bool Dirty { get; private set; }

        public void MarkDirty(float now)
        {
            // Only the first change sets the due time, so further edits never push the write back;
            // with the default 1 an edit at 10 saves at 11 or after.
            if (Dirty) return;
            Dirty = true;
            _due = now + _interval;
        }

        public bool ShouldSave(float now) => Dirty && now >= _due;

        /// <summary>
        /// Clearing Dirty lets the next change start a fresh interval.
        /// </summary>
        public void Saved() => Dirty = false;
    }
}
