using System.Collections.Generic;

/// <summary>
/// What a bot is: its look and name, whether it acts, how it walks (mode to, and for the box mode
/// the area tw..tx by ty..tz), its answers to keywords and its random lines (ua).
/// </summary>
internal sealed class BotProfile
{
    public string Name;
    public string Figure;
    public string Gender;
    public string Motto;
    public string to;
    public int tw;
    public int tx;
    public int ty;
    public int tz;
    public List<ar> Responses;
    public List<an> ua;
    private bool active;

    public BotProfile(string name, string figure, string gender, string motto, bool active, string to, int tw, int tx, int ty, int tz, List<ar> responses, List<an> ua)
    {
        Name = name;
        Figure = figure;
        Gender = gender;
        Motto = motto;
        this.active = active;
        this.to = to;
        this.tw = tw;
        this.tx = tx;
        this.ty = ty;
        this.tz = tz;
        Responses = responses;
        this.ua = ua;
    }

    public bool IsActive()
    {
        return active;
    }

    /// <summary>
    /// The first answer listing the keyword, compared without case; null when none does.
    /// </summary>
    public ar uc(string keyword)
    {
        string key = keyword.ToLower();
        foreach (ar response in Responses)
        {
            foreach (string word in response.Keywords)
            {
                if (word.ToLower() == key)
                {
                    return response;
                }
            }
        }
        return null;
    }

    public an aqo()
    {
        return ua[App.RandomInt(0, ua.Count - 1)];
    }
}
