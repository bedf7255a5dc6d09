using System.Collections.Generic;

/// <summary>
/// What a bot is: its look and name, whether it acts, how it walks (WalkMode, and for the box mode
/// the area MinX..MaxX by MinY..MaxY), its answers to keywords and its random lines (RandomLines).
/// </summary>
internal sealed class BotProfile
{
    public string Name;
    public string Figure;
    public string Gender;
    public string Motto;
    public string WalkMode;
    public int MinX;
    public int MaxX;
    public int MinY;
    public int MaxY;
    public List<BotResponse> Responses;
    public List<BotLine> RandomLines;
    private bool active;

    public BotProfile(string name, string figure, string gender, string motto, bool active, string walkMode, int minX, int maxX, int minY, int maxY, List<BotResponse> responses, List<BotLine> randomLines)
    {
        Name = name;
        Figure = figure;
        Gender = gender;
        Motto = motto;
        this.active = active;
        this.WalkMode = walkMode;
        this.MinX = minX;
        this.MaxX = maxX;
        this.MinY = minY;
        this.MaxY = maxY;
        Responses = responses;
        this.RandomLines = randomLines;
    }

    public bool IsActive()
    {
        return active;
    }

    /// <summary>
    /// The first answer listing the keyword, compared without case; null when none does.
    /// </summary>
    public BotResponse FindResponse(string keyword)
    {
        string key = keyword.ToLower();
        foreach (BotResponse response in Responses)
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

    public BotLine GetRandomLine()
    {
        return RandomLines[App.RandomInt(0, RandomLines.Count - 1)];
    }
}
