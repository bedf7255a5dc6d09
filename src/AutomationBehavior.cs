/// <summary>
/// Bot behaviour driven by two countdown timers that are decremented on each parameterless tick
/// call.
/// </summary>
internal sealed class AutomationBehavior : at
{
    private int actionTimer;
    private int moveTimer;

    public AutomationBehavior(int pValue)
    {
        // Both Random instances use the same seed, so when the ranges match they start in step.
        // The two timers differ only in range.
        actionTimer = new System.Random((pValue ^ 2) + System.DateTime.Now.Millisecond).Next(10, 250);
        moveTimer = new System.Random((pValue ^ 2) + System.DateTime.Now.Millisecond).Next(10, 30);
    }

    public override void OnStart()
    {
    }

    public override void OnPause(bool pBool)
    {
    }

    public override void OnEnter(UnitState pBattleSession)
    {
    }

    public override void OnLeave(Session pUser)
    {
    }

    public override void OnCommand(UnitState pBattleSession, string pBotName)
    {
        // Ignores units more than 8 apart, by the distance returned from app.
        if (ut().app(aqp().PosX, aqp().PosY, pBattleSession.PosX, pBattleSession.PosY) > 8)
            return;

        ar fBotTemplate = aqq().uc(pBotName);
        if (fBotTemplate == null)
            return;

        string fType = fBotTemplate.un.ToLower();
        if (fType == StringTable.Resolve(-1508933654))
        {
            aqp().Speak(null, fBotTemplate.um, false);
        }
        else if (fType == StringTable.Resolve(-1508934565))
        {
            aqp().Speak(null, fBotTemplate.um, true);
        }
        else if (fType == StringTable.Resolve(-1508933668))
        {
            PacketWriter whisper = new PacketWriter(25);
            whisper.WriteInt(aqp().Slot);
            whisper.WriteSeparatedString(fBotTemplate.um);
            whisper.WriteBool(false);
            pBattleSession.GetOwner().Send(whisper);
        }

        // A follow-up value is only applied when it is at least 1.
        if (fBotTemplate.uo >= 1)
            pBattleSession.ani(fBotTemplate.uo);
    }

    public override void __n838894fd93bbee7ab5098e45(UnitState pBattleSession, string pChatText)
    {
        // Replies to chat about half the time: RandomInt(0, 10) >= 5.
        if (App.RandomInt(0, 10) >= 5)
            aqp().Speak(null, StringTable.Resolve(-1508935053), true);
    }

    public override void __n838894fd93bbee7ab5098e45()
    {
        if (actionTimer <= 0)
        {
            if (aqq().ua.Count > 0)
            {
                an fAction = aqq().aqo();
                aqp().Speak(null, fAction.tj, fAction.tk);
            }
            // After firing, the action timer is reset, even when there were no actions to run.
            actionTimer = App.RandomInt(10, 300);
        }
        else
            actionTimer--;

        if (moveTimer <= 0)
        {
            int fX = 0, fY = 0;

            // A mode that matches neither branch issues no move but still resets the timer.
            string fMode = aqq().to.ToLower();
            if (fMode == StringTable.Resolve(-1508943169))
            {
                fX = App.RandomInt(0, ut().aor().td);
                fY = App.RandomInt(0, ut().aor().te);

                aqp().MoveTo(fX, fY);
            }
            else if (fMode == StringTable.Resolve(-1508935097))
            {
                fX = App.RandomInt(aqq().tw, aqq().tx);
                fY = App.RandomInt(aqq().ty, aqq().tz);

                aqp().MoveTo(fX, fY);
            }

            // The next move comes 1 to 30 ticks later, a shorter minimum than the constructor's
            // 10.
            moveTimer = App.RandomInt(1, 30);
        }
        else moveTimer--;
    }
}
