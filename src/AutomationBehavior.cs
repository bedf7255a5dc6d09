/// <summary>
/// Bot behaviour driven by two countdown timers that are decremented on each OnTick call.
/// </summary>
internal sealed class AutomationBehavior : BotBehavior
{
    private int speechTimer;
    private int moveTimer;

    public AutomationBehavior(int pSeed)
    {
        // Both Random instances use the same seed, so when the ranges match they start in step.
        // The two timers differ only in range.
        speechTimer = new System.Random((pSeed ^ 2) + System.DateTime.Now.Millisecond).Next(10, 250);
        moveTimer = new System.Random((pSeed ^ 2) + System.DateTime.Now.Millisecond).Next(10, 30);
    }

    public override void OnStart()
    {
    }

    public override void OnPause(bool pPaused)
    {
    }

    public override void OnEnter(UnitState pUnit)
    {
    }

    public override void OnLeave(Session pUser)
    {
    }

    public override void OnCommand(UnitState pUnit, string pKeyword)
    {
        // Ignores units farther than HearingRange, by the distance returned from GetDistance.
        if (GetZone().GetDistance(GetUnit().PosX, GetUnit().PosY, pUnit.PosX, pUnit.PosY) > Zone.HearingRange)
            return;

        BotResponse fResponse = GetProfile().FindResponse(pKeyword);
        if (fResponse == null)
            return;

        string fType = fResponse.Type.ToLower();
        if (fType == StringTable.Resolve(-1508933654))
        {
            GetUnit().Speak(null, fResponse.Text, false);
        }
        else if (fType == StringTable.Resolve(-1508934565))
        {
            GetUnit().Speak(null, fResponse.Text, true);
        }
        else if (fType == StringTable.Resolve(-1508933668))
        {
            PacketWriter whisper = new PacketWriter(25);
            whisper.WriteInt(GetUnit().Slot);
            whisper.WriteSeparatedString(fResponse.Text);
            whisper.WriteBool(false);
            pUnit.GetOwner().Send(whisper);
        }

        // A follow-up value is only applied when it is at least 1.
        if (fResponse.ServeItemId >= 1)
            pUnit.CarryItem(fResponse.ServeItemId);
    }

    public override void OnChat(UnitState pUnit, string pChatText)
    {
        // Replies to chat about half the time: RandomInt(0, 10) >= 5.
        if (App.RandomInt(0, 10) >= 5)
            GetUnit().Speak(null, StringTable.Resolve(-1508935053), true);
    }

    public override void OnTick()
    {
        if (speechTimer <= 0)
        {
            if (GetProfile().RandomLines.Count > 0)
            {
                BotLine fLine = GetProfile().GetRandomLine();
                GetUnit().Speak(null, fLine.Text, fLine.Shout);
            }
            // After firing, the speech timer is reset, even when there were no actions to run.
            speechTimer = App.RandomInt(10, 300);
        }
        else
            speechTimer--;

        if (moveTimer <= 0)
        {
            int fX = 0, fY = 0;

            // A mode that matches neither branch issues no move but still resets the timer.
            string fMode = GetProfile().WalkMode.ToLower();
            if (fMode == StringTable.Resolve(-1508943169))
            {
                fX = App.RandomInt(0, GetZone().GetMap().MaxX);
                fY = App.RandomInt(0, GetZone().GetMap().MaxY);

                GetUnit().MoveTo(fX, fY);
            }
            else if (fMode == StringTable.Resolve(-1508935097))
            {
                fX = App.RandomInt(GetProfile().MinX, GetProfile().MaxX);
                fY = App.RandomInt(GetProfile().MinY, GetProfile().MaxY);

                GetUnit().MoveTo(fX, fY);
            }

            // The next move comes 1 to 30 ticks later, a shorter minimum than the constructor's
            // 10.
            moveTimer = App.RandomInt(1, 30);
        }
        else moveTimer--;
    }
}
