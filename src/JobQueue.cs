/// <summary>
/// Progress of the numbered jobs of each character. The progress lives in the character's Counts
/// (job id to progress) and each change is written to the database.
/// </summary>
internal sealed class JobQueue
{
    private object progressLock;

    public void Load()
    {
        this.progressLock = new object();
    }

    /// <summary>
    /// Adds amount to the character's progress on job id; a job without progress starts at 0. Every
    /// call adds, so calling it again for the same event counts again.
    /// </summary>
    public void AddProgress(Session session, uint jobId, int amount)
    {
        ItemRecord character = session.GetCharacter();
        lock (this.progressLock)
        {
            int progress;
            character.Counts.TryGetValue(jobId, out progress);
            progress += amount;
            character.Counts[jobId] = progress;

            using (DbSession db = App.GetDbPoolService().Acquire())
            {
                db.AddParameter("@character", character.ItemId);
                db.AddParameter("@job", jobId);
                db.AddParameter("@progress", progress);
                db.ExecuteQuery("REPLACE INTO character_jobs (character_id, job_id, progress) VALUES (@character, @job, @progress)");
            }
        }
    }
}
