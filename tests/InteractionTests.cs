/*
 * Drives the station's controls through InteractTrigger presses, stepped frames and a captured
 * custom-message outbox. The Act extensions switch the local side between server and client and
 * add remote players. They also take a client's request from the outbox without delivering it and
 * re-deliver altered copies, so the tests can check what the server accepts and what clients
 * apply. Assertions count log text after a Host mark and read sign and callbox text, while
 * Host.Frames advances holds, cooldowns, chimes and door motion.
 */
using System.Linq;
using System.Text.RegularExpressions;
using GameNetcodeStuff;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace PlatformZero.Tests;

/// <summary>What the tests do on the host's side around a station.</summary>
static class Act {
    /// <summary>Plays the server (0) or a client.</summary>
    internal static void Be(this World w, ulong client) { w.Network.IsServer = client == 0; w.Network.LocalClientId = client; }
    /// <summary>The local player stands at a spot (by default at the control) and presses [E].</summary>
    internal static void Use(this World w, InteractTrigger control, Vector3? at = null) {
        // Defaults to standing half a unit above the control, as World.Press does; passing a spot
        // lets a test press from elsewhere, such as outside the bulkhead.
        w.Player.transform.position = at ?? control.transform.position + Vector3.up * .5f;
        w.Player.isInsideFactory = true;
        control.Interact(w.Player.transform);
    }
    /// <summary>Another player in the session, as the server sees them.</summary>
    internal static PlayerControllerB Join(this World w, ulong id, Vector3 at) {
        var p = new GameObject("Player " + id).AddComponent<PlayerControllerB>();
        p.actualClientId = id; p.transform.position = at; p.isInsideFactory = true;
        // Appends to the game's player list; the id is added to the connected clients only when
        // missing, since a test may already have added it.
        w.Ship.allPlayerScripts = w.Ship.allPlayerScripts.Append(p).ToArray();
        if (!w.Network.ConnectedClientsIds.Contains(id)) w.Network.ConnectedClientsIds.Add(id);
        return p;
    }
    /// <summary>Client 1 presses a control; its request is taken from the outbox, undelivered.</summary>
    internal static NamedMessage Sent(this World w, string control) {
        // As client 1 the press only queues a request. Single fails unless exactly one message was
        // sent, and clearing the outbox leaves only later messages for the test's assertions.
        w.Be(1); w.Press(control); w.Be(0);
        var outbox = w.Network.CustomMessagingManager.Outbox;
        var request = Assert.Single(outbox); outbox.Clear();
        return request;
    }
    internal static bool Deliver(this World w, NamedMessage m) => w.Network.CustomMessagingManager.Deliver(m);
    /// <summary>
    /// Copies name and target; replacing the data or sender lets a test deliver a tampered copy.
    /// </summary>
    internal static NamedMessage With(this NamedMessage m, byte[] data = null, ulong? sender = null) =>
        new() { Name = m.Name, Sender = sender ?? m.Sender, Target = m.Target, Data = data ?? m.Data };
    /// <summary>
    /// The text is escaped so it matches literally; counts non-overlapping occurrences since the
    /// mark.
    /// </summary>
    internal static int Count(int mark, string text) => Regex.Matches(Host.Since(mark), Regex.Escape(text)).Count;
    /// <summary>
    /// Of all signs bearing this text, returns the one nearest the given point.
    /// </summary>
    internal static TextMeshPro Sign(string text, Vector3 near) => Object.FindObjectsOfType<TextMeshPro>()
        .Where(t => t.name == "Sign: " + text).OrderBy(t => Vector3.Distance(t.transform.position, near)).First();
    internal static TextMeshPro Callbox => Object.FindObjectsOfType<TextMeshPro>().First(t => t.text.StartsWith("RETURN SERVICE /"));
    /// <summary>
    /// Positions match within 0.01 units; the failure message shows both.
    /// </summary>
    internal static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < .01f, actual + " is not at " + expected);
}

public class InteractionTests {
    [Fact]
    public void HostAppliesItsOwnPressClientsGoThroughTheServer() {
        var world = new World(); world.Land();
        var outbox = world.Network.CustomMessagingManager.Outbox;
        world.Network.ConnectedClientsIds.Add(1);
        int mark = Host.Mark();
        world.Press("Old ticket punch");
        Assert.Equal(1, Act.Count(mark, "Station event applied: kind=2;"));
        var told = Assert.Single(outbox); outbox.Clear();
        Assert.Equal((0ul, 1ul, 20), (told.Sender, told.Target, told.Data.Length));
        var request = world.Sent("Transit bulkhead");
        Assert.Equal((1ul, 0ul, 8), (request.Sender, request.Target, request.Data.Length));
        Assert.Equal(0, Act.Count(mark, "Bulkhead 500"));
        world.Join(1, World.Control("Transit bulkhead").transform.position);
        Assert.True(world.Deliver(request));
        Assert.Equal(1, Act.Count(mark, "Bulkhead 500 opening"));
        var ev = Assert.Single(outbox);
        Assert.Equal((0ul, 1ul, 20), (ev.Sender, ev.Target, ev.Data.Length));
        world.Be(1);
        Assert.True(world.Deliver(ev));
        Assert.Equal(2, Act.Count(mark, "Bulkhead 500 opening"));
    }

    [Fact]
    public void ServerDropsBadRequestsAndClientsDropBadEvents() {
        var world = new World(); world.Land();
        var outbox = world.Network.CustomMessagingManager.Outbox;
        var door = World.Control("Transit bulkhead").transform;
        var request = world.Sent("Transit bulkhead");
        var remote = world.Join(1, door.position + door.forward * 5);
        int mark = Host.Mark();
        world.Deliver(request);
        remote.transform.position = door.position; remote.isPlayerDead = true;
        world.Deliver(request);
        remote.isPlayerDead = false; remote.isPlayerControlled = false;
        world.Deliver(request);
        Assert.Equal(3, Act.Count(mark, "Station request rejected: client=1; id=500"));
        remote.isPlayerControlled = true;
        var otherSeed = request.Data.ToArray(); otherSeed[0] ^= 1;
        world.Deliver(request.With(otherSeed));
        world.Deliver(request.With(request.Data.Concat(new byte[12]).ToArray()));
        Assert.Equal(0, Act.Count(mark, "Station event applied"));
        Assert.Empty(outbox);
        world.Deliver(request);
        var ev = Assert.Single(outbox);
        world.Be(1); mark = Host.Mark();
        otherSeed = ev.Data.ToArray(); otherSeed[0] ^= 1;
        world.Deliver(ev.With(sender: 2));
        world.Deliver(ev.With(otherSeed));
        world.Deliver(ev.With(ev.Data.Take(8).ToArray()));
        Assert.Equal(0, Act.Count(mark, "Station event applied"));
        world.Deliver(ev);
        Assert.Equal(1, Act.Count(mark, "Station event applied: kind=11; id=500; player=1"));
    }

    [Fact]
    public void InspectionHoldsTheRequesterInTheWaitingRoomForTwelveSeconds() {
        var world = new World(); world.Land();
        var at = world.Press("Inspection request button").transform.position;
        var label = Act.Sign("ATTENDANT READY", at);
        Host.Frames(.3f);
        Assert.Equal("RESETTING / 18s", label.text);
        Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name == "The Conductor" && Vector3.Distance(t.position, at) < 3);
        Host.Frames(1);
        Act.Near(at + Vector3.up * .5f, world.Player.transform.position);
        Host.Frames(.3f);
        Act.Near(Station.Origin + new Vector3(1000, .2f, 19), world.Player.transform.position);
        Host.Frames(11.7f);
        Assert.Equal(1000, world.Player.transform.position.x - Station.Origin.x, 1);
        Host.Frames(.4f);
        Act.Near(at + new Vector3(0, -.94f, 2), world.Player.transform.position);
        int mark = Host.Mark();
        world.Press("Inspection request button");
        Host.Frames(2.6f);
        Assert.Equal(0, Act.Count(mark, "kind=1;"));
        Assert.StartsWith("RESETTING / ", label.text);
        Host.Frames(2f);
        Assert.Equal("ATTENDANT READY", label.text);
    }

    [Fact]
    public void ReturnBellOnlyInTheHoldsLastSevenSecondsAndTheRoomWaitsOutItsReset() {
        var world = new World(); world.Land();
        var request = world.Sent("Inspection request button");
        var at = world.Press("Inspection request button").transform.position;
        Host.Frames(2);
        world.Press("Return bell"); Host.Frames(.1f);
        Assert.Equal(1000, world.Player.transform.position.x - Station.Origin.x, 1);
        Host.Frames(4.5f);
        world.Press("Return bell"); Host.Frames(.1f);
        Act.Near(at + new Vector3(0, -.94f, 2), world.Player.transform.position);
        world.Join(1, at);
        Host.Frames(8.4f);
        int mark = Host.Mark();
        world.Deliver(request);
        Host.Frames(3.2f);
        Assert.Equal(0, Act.Count(mark, "kind=1;"));
        world.Player.transform.position = at;
        world.Deliver(request);
        Host.Frames(2);
        Assert.Equal(1, Act.Count(mark, "kind=1; id=0; player=1"));
        Act.Near(at, world.Player.transform.position);
    }

    [Fact]
    public void EachTicketCountsOnceRefillingUpToThreeAndAllThreeRestoreTheBoard() {
        var world = new World(); world.Land();
        var board = Object.FindObjectsOfType<TextMeshPro>().Single(t => t.name.StartsWith("Sign: PLATFORM 0\n"));
        var punches = Object.FindObjectsOfType<InteractTrigger>().Where(t => t.name == "Old ticket punch").ToArray();
        Assert.Equal(3, punches.Length);
        world.Press("Return Service callbox");
        Assert.StartsWith("RETURN SERVICE / 2 TICKETS", Act.Callbox.text);
        int mark = Host.Mark();
        world.Use(punches[0]); world.Use(punches[0]);
        Assert.Equal(1, Act.Count(mark, "kind=2;"));
        Assert.StartsWith("RETURN SERVICE / 3 TICKETS", Act.Callbox.text);
        world.Use(punches[1]);
        Assert.StartsWith("PLATFORM 0", board.text);
        world.Use(punches[2]);
        Assert.StartsWith("RETURN SERVICE / 3 TICKETS", Act.Callbox.text);
        Assert.Equal("SERVICE RESTORED\nNEXT STOP: 71-GORDION\nTHANK YOU, GREAT ASSET.", board.text);
        Assert.Contains("[HUD] Transit authority: All three tickets punched.", Host.Since(mark));
    }

    [Fact]
    public void ReturnServiceLightsARouteToTheMainExitChimingEveryEightSeconds() {
        var world = new World(); world.Land();
        var callbox = Object.FindObjectsOfType<InteractTrigger>().Last(t => t.name == "Return Service callbox");
        int mark = Host.Mark();
        world.Use(callbox);
        var call = Regex.Match(Host.Since(mark), @"Return Service dispatched: room=(\d+); route=([\d,]+); charges=2");
        Assert.True(call.Success);
        var route = call.Groups[2].Value.Split(',');
        Assert.True(route.Length > 2 && route[0] == call.Groups[1].Value && route[^1] == "0");
        var markers = Object.FindObjectsOfType<MeshRenderer>().Where(r => r.name == "Return Service / follow arrows").ToArray();
        Assert.True(markers.Length >= route.Length - 1);
        Assert.All(markers, m => Assert.Equal("P0 Exit phosphor", m.sharedMaterial.name));
        Host.Frames(.5f);
        Assert.EndsWith("SERVICE ACTIVE / 60s", Act.Callbox.text);
        Host.Frames(60);
        var chimes = Regex.Matches(Host.Since(mark), @"kind=10; id=(\d+)").Select(m => m.Groups[1].Value);
        Assert.Equal(Enumerable.Range(0, 8).Select(i => route[i % route.Length]), chimes);
        Assert.All(markers, m => Assert.True(m == null));
        Assert.Contains("SIGNAL COOLING / ", Act.Callbox.text);
        Host.Frames(27.5f);
        mark = Host.Mark();
        world.Use(callbox);
        Assert.Equal(0, Act.Count(mark, "dispatched"));
        Host.Frames(4);
        Assert.EndsWith("PRESS CALLBOX TO REQUEST ROUTE", Act.Callbox.text);
        world.Use(callbox);
        Assert.Contains("charges=1", Host.Since(mark));
    }

    [Fact]
    public void CallboxWithNoChargesWaitsForAPunchedTicket() {
        var world = new World(); world.Land();
        // Three dispatches, each followed by 92 s, use every ticket. A press then does nothing
        // until a punch adds one ticket, which the next dispatch spends.
        for (int i = 0; i < 3; i++) { world.Press("Return Service callbox"); Host.Frames(92, .5f); }
        Assert.Equal("RETURN SERVICE / 0 TICKETS\nPUNCH A TICKET TO REFILL", Act.Callbox.text);
        int mark = Host.Mark();
        world.Press("Return Service callbox");
        Assert.Equal(0, Act.Count(mark, "dispatched"));
        world.Press("Old ticket punch");
        Assert.Equal("RETURN SERVICE / 1 TICKETS\nPRESS CALLBOX TO REQUEST ROUTE", Act.Callbox.text);
        world.Press("Return Service callbox");
        Assert.Contains("charges=0", Host.Since(mark));
    }

    [Fact]
    public void BulkheadRisesOverASecondClosesAfterItsCooldownAndOpensForACreature() {
        var world = new World(); world.Land();
        var panel = world.Press("Transit bulkhead"); var door = panel.transform; var collider = panel.GetComponent<Collider>();
        var shut = door.position; var outside = shut + Vector3.down * 1.6f + door.forward * 2.2f;
        var control = World.Control("Bulkhead control");
        Host.Frames(.5f);
        Assert.Equal(shut.y + 3.65f * .5f / .95f, door.position.y, 2);
        Host.Frames(.4f);
        Assert.True(collider.enabled);
        Host.Frames(.1f);
        Assert.Equal(shut.y + 3.65f, door.position.y, 2);
        Assert.False(collider.enabled);
        int mark = Host.Mark();
        world.Use(control, outside);
        Assert.Equal(0, Act.Count(mark, "closing"));
        Host.Frames(.9f);
        world.Use(control, outside);
        Assert.Equal(1, Act.Count(mark, "Bulkhead 500 closing"));
        Host.Frames(1);
        Act.Near(shut, door.position);
        Assert.True(collider.enabled);
        var creature = new GameObject("Creature").AddComponent<EnemyAI>();
        creature.transform.position = outside + door.forward * 2;
        world.Round.SpawnedEnemies.Add(creature);
        Host.Frames(.3f);
        Assert.Equal(1, Act.Count(mark, "Bulkhead 500 opening"));
    }

    [Fact]
    public void BulkheadWillNotCloseOnSomeoneAndIgnoresDeadCreatures() {
        var world = new World(); world.Land();
        var door = world.Press("Transit bulkhead").transform;
        var center = door.position + Vector3.down * 1.75f; var outside = center + door.forward * 2.2f;
        var control = World.Control("Bulkhead control");
        Host.Frames(2);
        int mark = Host.Mark();
        world.Press("Bulkhead control");
        Assert.Equal(0, Act.Count(mark, "closing"));
        world.Use(control, outside);
        Host.Frames(.3f);
        world.Player.transform.position = center;
        Host.Frames(.3f);
        Assert.Equal(1, Act.Count(mark, "Bulkhead 500 closing"));
        Assert.Equal(1, Act.Count(mark, "Bulkhead 500 opening"));
        world.Player.transform.position = outside;
        Host.Frames(2);
        Assert.Equal(center.y + 5.4f, door.position.y, 2);
        world.Use(control, outside);
        Host.Frames(1.2f);
        var creature = new GameObject("Creature").AddComponent<EnemyAI>();
        creature.transform.position = center; creature.isEnemyDead = true;
        world.Round.SpawnedEnemies.Add(creature);
        Host.Frames(.5f);
        Assert.Equal(1, Act.Count(mark, "Bulkhead 500 opening"));
        Act.Near(center + Vector3.up * 1.75f, door.position);
    }

    [Fact]
    public void GenuineExitTakesTheLivingLocalPlayerOutside() {
        var world = new World(); world.Land();
        world.Player.isPlayerDead = true;
        var exit = world.Press("Genuine exit 1");
        Act.Near(exit.transform.position + Vector3.up * .5f, world.Player.transform.position);
        Assert.True(world.Player.isInsideFactory);
        world.Player.isPlayerDead = false;
        world.Press("Genuine exit 1");
        var outside = Object.FindObjectsOfType<EntranceTeleport>().Single(e => e.entranceId == 1 && e.isEntranceToBuilding);
        Act.Near(outside.entrancePoint.position, world.Player.transform.position);
        Assert.False(world.Player.isInsideFactory);
    }
}
