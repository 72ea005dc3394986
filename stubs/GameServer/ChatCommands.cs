// Game-server stand-in: the chat commands (#afk, #ignore, #rename, the staff commands, #event) and their answers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Riptide;

public partial class GameServer
{
    // The running arena event (0 none), its arena and parameters, as EventsController reads them.
    public uint eventId;
    public uint eventLocation;
    public List<float> eventParams = new List<float>();

    // The client's own word list, so a rename is checked again here.
    private static readonly string[] badWords = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "ProfanityWords.txt"))
        .ToLowerInvariant().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

    /// <summary>
    /// 5-bit ClientCommand id and its argument (" " when none), as NetworkManager.NewClientCommand writes them.
    /// </summary>
    [MessageHandler((ushort)ClientToServerId.CommandExec)]
    private static void CommandExec(ushort fromClientId, Message message)
    {
        message.GetBits(5, out ushort commandId);
        string argument = message.GetString();
        current.Received(ClientToServerId.CommandExec, fromClientId, commandId, argument);

        Session session = current.sessions[fromClientId];
        if (!session.loggedIn || commandId < 1 || commandId > Enum.GetValues(typeof(ClientCommand)).Length)
            return;
        ushort code = current.RunCommand(session, (ClientCommand)commandId, argument.Trim());
        Console.WriteLine($"#{(ClientCommand)commandId} {argument.Trim()} from {session.account.name}: code {code}");
        current.SendCommandExecReturn(session.id, commandId, argument, code);
    }

    /// <summary>
    /// Codes as NetworkManager.CommandExecReturn reads them: 0 unknown error, 1 success, 2 insufficient privilege
    /// (rename: renamed within 24 h), 3 user not found or online (afk: not in a lobby; rename: name taken).
    /// </summary>
    private ushort RunCommand(Session session, ClientCommand command, string argument)
    {
        Account account = session.account;
        Session target = Online(argument);
        if (target != null && !target.loggedIn)
            target = null;

        switch (command)
        {
            case ClientCommand.Afk:
                // The main lobby or an arena's lobby (20-29, 40-49, ... 120-129).
                if (session.location != 1 && !(session.location >= 20 && session.location < 130 && session.location / 10 % 2 == 0))
                    return 3;
                session.afk = true;
                return 1;
            case ClientCommand.Ignore:
            case ClientCommand.UnIgnore:
                if (target == null || target == session)
                    return 3;
                account.ignoredPlayerIds.Remove(target.account.serverPId);
                if (command == ClientCommand.Ignore)
                    account.ignoredPlayerIds.Add(target.account.serverPId);
                Save();
                return 1;
            case ClientCommand.Rename:
                return Rename(session, argument);
        }

        // Staff only.
        if (account.lobbyRank >= 0)
            return 2;
        if (command == ClientCommand.Event)
            return StartEvent(argument);
        if (target == null)
            return 3;
        switch (command)
        {
            case ClientCommand.Zero:
            case ClientCommand.UnZero:
                target.account.zero = command == ClientCommand.Zero;
                // A zeroed player's bounty is kept at 0 (SetBounty) from now on.
                ArenaPlayer zeroed = ArenaPlayerOf(target.id);
                if (zeroed != null && target.account.zero)
                    SetBounty(zeroed, 0);
                break;
            case ClientCommand.Harmless:
            case ClientCommand.UnHarmless:
                target.account.harmless = command == ClientCommand.Harmless;
                break;
            case ClientCommand.Shutup:
            case ClientCommand.UnShutup:
                target.account.shutup = command == ClientCommand.Shutup;
                break;
            case ClientCommand.Kick:
                SendLogout(target.id);
                LogOut(target, tick);
                break;
        }
        Save();
        return 1;
    }

    // In the main lobby only, 3 to 16 characters, once in 24 hours, to a name not taken and not profane.
    private ushort Rename(Session session, string name)
    {
        Account account = session.account;
        if (session.location != 1 || name.Length < 3 || name.Length > 16)
            return 0;
        if (DateTime.UtcNow - account.renamed < TimeSpan.FromHours(24))
            return 2;
        if ((accounts.TryGetValue(name, out Account holder) && holder != account) || badWords.Any(name.ToLowerInvariant().Contains))
            return 3;

        accounts.Remove(account.name);
        account.name = name;
        account.renamed = DateTime.UtcNow;
        accounts[name] = account;
        Save();
        foreach (Session other in LoggedIn())
            if (other != session)
                SendUserNameUpdate(other.id, session);
        return 1;
    }

    /// <summary>
    /// "#event ID ARENA P1 P2 P3 [P4]": ids 1 (impulse) and 3 (phoenix) take four parameters, 2 (PK4) three, as
    /// EventsController.SetEvent reads them; "#event 0" ends the event. Every player is told.
    /// </summary>
    private ushort StartEvent(string argument)
    {
        string[] words = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || !uint.TryParse(words[0], out uint id) || id > 3)
            return 0;
        int count = id == 0 ? 0 : id == 2 ? 3 : 4;
        uint location = 0;
        List<float> parameters = new List<float>();
        if (id > 0 && (words.Length != 2 + count || !uint.TryParse(words[1], out location) || location > 127))
            return 0;
        foreach (string word in words.Skip(2))
        {
            if (!float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float parameter))
                return 0;
            parameters.Add(parameter);
        }

        eventId = id;
        eventLocation = location;
        eventParams = parameters;
        foreach (Session receiver in LoggedIn())
        {
            Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.eventIdUpdated);
            AddEvent(message, true);
            server.Send(message, receiver.id);
        }
        return 1;
    }

    // Read by EventsController.EventIdUpdate (always whole) and, in loggedIn, SendClientUpdates.ClientLogin (the id
    // alone when no event runs): 4-bit id, 7-bit arena, 3-bit count and the parameters.
    private void AddEvent(Message message, bool whole)
    {
        message.AddBits(eventId, 4);
        if (eventId == 0 && !whole)
            return;
        message.AddBits(eventLocation, 7);
        message.AddBits((uint)eventParams.Count, 3);
        foreach (float parameter in eventParams)
            message.AddFloat(parameter);
    }

    // Read by NetworkManager.CommandExecReturn (commandExecReturn).
    private void SendCommandExecReturn(ushort toClientId, ushort commandId, string argument, ushort code)
    {
        Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.commandExecReturn);
        message.AddBits(commandId, 5);
        message.AddString(argument);
        message.AddBits(code, 2);
        server.Send(message, toClientId);
    }

    // Read by NetworkManager.UserNameUpdate (userNameUpdate).
    private void SendUserNameUpdate(ushort toClientId, Session session)
    {
        Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.userNameUpdate);
        message.AddBits(session.id, 12);
        message.AddString(session.account.name);
        server.Send(message, toClientId);
    }
}
