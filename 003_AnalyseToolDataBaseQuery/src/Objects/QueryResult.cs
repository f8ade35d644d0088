using System;

namespace AnalyseTool.DataBase.Query.Objects;

/// <summary>
/// Base type for results; it carries timing and pool information for the query that made it.
/// </summary>
public class QueryResult
{
    /// <summary>
    /// The session ID of the query.
    /// </summary>
    public string? SessionId { get; set; }

    /// <summary>
    /// The pool entry ID of the query.
    /// </summary>
    public string? PoolEntry { get; set; }

    /// <summary>
    /// The name of the query.
    /// </summary>
    public string Name { get; set; } = "GetType";

    /// <summary>
    /// The time the query started.
    /// </summary>
    public DateTime? StartTime { get; set; } = DateTime.Now;

    /// <summary>
    /// The time the query ended.
    /// </summary>
    public DateTime? EndTime { get; set; }

    /// <summary>
    /// Sets the end time of the query to the current time.
    /// </summary>
    public void SetEndTime()
    {
        // StartTime is set when the object is created, so the duration runs from creation until
        // this call.
        EndTime = DateTime.Now;
    }

    /// <summary>
    /// Gets the duration of the query in milliseconds.
    /// </summary>
    public double GetMs
    {
        get
        {
            // Gives 0 until SetEndTime is called, or if either time is cleared.
            if (StartTime is null || EndTime is null) return 0;

            return (EndTime - StartTime)!.Value.TotalMilliseconds;
        }
    }

    /// <summary>
    /// Gets the duration of the query as a <see cref="TimeSpan"/>.
    /// </summary>
    public TimeSpan GetTimeSpan
    {
        get
        {
            // Gives TimeSpan.Zero in the same cases where GetMs gives 0.
            if (!StartTime.HasValue || !EndTime.HasValue) return TimeSpan.Zero;
            return EndTime.Value - StartTime.Value;
        }
    }
    
    /// <summary>
    /// The initial count of results.
    /// </summary>
    public int InitialCount { get; set; } = 0;
}
