/*
 * Runs the station during a round. Button requests are checked in HandleRequest and, when
 * accepted, passed to Plugin.Instance.Broadcast as a kind code, target id and player id, which
 * Apply consumes. Apply drives inspections, ticket punching, blackouts, train passes and attendant
 * appearances, and Update ticks local detention, the lights, the board text and the moving train.
 * On the server, Update also picks an ambient event every 65 to 99 seconds while a living player
 * is in the station. Level objects changed here queue an undo action in restores, which Restore
 * replays in reverse order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DunGen;
using GameNetcodeStuff;
using TMPro;
using Unity.AI.Navigation;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Rendering;

namespace PlatformZero;

public sealed partial class Station : MonoBehaviour
{
    /// <summary>
    /// Captures the current position in an undo closure before moving; the null check lets Restore
    /// skip transforms destroyed in the meantime.
    /// </summary>
    private void Move(Transform t, Vector3 target)
    {
        Vector3 original = t.position;
        restores.Add(() => { if (t != null) t.position = original; });
        t.position = target;
    }

    /// <summary>
    /// Builds a sort key from sibling indices, root first, each padded to five digits so string
    /// order matches hierarchy order; a child at index 3 under a root at index 12 gives
    /// "00012/00003/". Sorting by it keeps assignment independent of the order the Find calls
    /// return objects.
    /// </summary>
    private static string Hierarchy(Component c)
    {
        string s = "";
        for (Transform t = c.transform; t != null; t = t.parent) s = t.GetSiblingIndex().ToString("D5") + "/" + s;
        return s;
    }

    /// <summary>
    /// Moves every scrap spawn, AI node and vent floor node onto the loot points, then adds extra
    /// spawn markers on each point; all moves are undoable through restores.
    /// </summary>
    private void RelocateSpawns()
    {
        int i = 0;
        foreach (RandomScrapSpawn scrap in UnityEngine.Object.FindObjectsOfType<RandomScrapSpawn>().OrderBy(Hierarchy))
        {
            // Cycles through loot: with 3 points and 5 spawns the indices are 0, 1, 2, 0, 1. loot
            // must be non-empty or the modulo throws.
            Move(scrap.transform, loot[i++ % loot.Count]);
            // The spawn's own settings are saved before being overridden so Restore can put them
            // back.
            bool oldCopy = scrap.spawnedItemsCopyPosition;
            Transform oldParent = scrap.spawnWithParent;
            restores.Add(() => { if (scrap != null) { scrap.spawnedItemsCopyPosition = oldCopy; scrap.spawnWithParent = oldParent; } });
            scrap.spawnedItemsCopyPosition = true;
            scrap.spawnWithParent = null;
        }
        // Collects the distinct, non-null item groups used by the current level's scrap, skipping
        // null entries at every step.
        var groups = (RoundManager.Instance.currentLevel.spawnableScrap ?? new List<SpawnableItemWithRarity>()).Where(e => e != null && e.spawnableItem != null && e.spawnableItem.spawnPositionTypes != null).SelectMany(e => e.spawnableItem.spawnPositionTypes).Where(g => g != null).Distinct().ToList();
        // With no groups, a single null group still yields one marker per loot point.
        if (groups.Count == 0) groups.Add(null);
        // One marker per group per loot point, so 2 groups and 10 points give 20 markers, all
        // parented to the station.
        foreach (ItemGroup group in groups)
            foreach (Vector3 p in loot)
            {
                var o = new GameObject("P0 distributed scrap marker");
                o.transform.SetParent(transform, false);
                o.transform.position = p;
                var spawn = o.AddComponent<RandomScrapSpawn>();
                spawn.spawnableItems = group;
                spawn.spawnedItemsCopyPosition = false;
                spawn.itemSpawnRange = 1.4f;
            }
        i = 0;
        // AI nodes reuse the same cycle, placed 0.15 below each loot point.
        foreach (var node in GameObject.FindGameObjectsWithTag("AINode").OrderBy(o => Hierarchy(o.transform))) Move(node.transform, loot[i++ % loot.Count] - Vector3.up * 0.15f);
        i = 0;
        foreach (var vent in UnityEngine.Object.FindObjectsOfType<EnemyVent>().OrderBy(Hierarchy))
        {
            // Vents without a floor node are skipped before i advances, so they don't consume a
            // loot slot.
            if (vent.floorNode == null) continue;
            // Spreads vents across loot with a stride of 7 from offset 10: with 20 points the
            // first three vents land on 10, 17 and 4.
            var p = loot[(i++ * 7 + 10) % loot.Count];
            Move(vent.floorNode, p);
            Box("Vent grille", p - Vector3.up * 0.2f, new Vector3(1, .07f, 1), dark, false);
        }
    }

    /// <summary>
    /// Returns null when no network manager exists; callers check for null before use.
    /// </summary>
    private PlayerControllerB Local() => GameNetworkManager.Instance == null ? null : GameNetworkManager.Instance.localPlayerController;

    /// <summary>
    /// Decides what a button press from client sender triggers. Id ranges are tested in order:
    /// return bell, passage doors at or above PassageDoorBase, callboxes, tickets 100 to 102, then
    /// room inspections 0 to Rooms.Length - 1.
    /// </summary>
    internal void HandleRequest(ulong sender, int id)
    {
        if (!ready || StartOfRound.Instance == null || StartOfRound.Instance.inShipPhase || StartOfRound.Instance.shipIsLeaving) return;
        var p = StartOfRound.Instance.allPlayerScripts.FirstOrDefault(x => x != null && x.actualClientId == sender && x.isPlayerControlled && !x.isPlayerDead);
        // The sender needs a live, controlled player within 4.5 units of the pressed button;
        // anything else is only logged.
        if (p == null || !buttons.ContainsKey(id) || Vector3.Distance(p.transform.position, buttons[id]) > 4.5f)
        {
            Plugin.Log.LogDebug("Station request rejected: client=" + sender + "; id=" + id + "; player missing, dead, or out of range.");
            return;
        }
        // The bell works only within the last 7 seconds of a detention: with the 13.4-second hold
        // set below, that is 6.4 seconds after the request. Without a detention the bell does
        // nothing, and any other request from a detained sender is dropped until the hold ends.
        if (id == ReturnBell) { if (detained.TryGetValue(sender, out float hold) && Time.time >= hold - 7f) { detained.Remove(sender); Plugin.Instance.Broadcast(Return, 0, sender); } return; } if (detained.TryGetValue(sender, out float until) && Time.time < until) return;
        // Tested before the callbox and ticket ranges, so every id at or above PassageDoorBase
        // goes to the passage doors.
        if (id >= PassageDoorBase) { RequestPassageDoor(id, sender); return; }
        // Callboxes ignore cooldowns and start the return service only when returnService.CanStart
        // allows it; the broadcast id is the room index.
        if (id >= CallboxBase && id < CallboxBase + plan.Rooms.Length) { if (returnService.CanStart(ServiceTime)) Plugin.Instance.Broadcast(ServiceStart, id - CallboxBase, sender); return; }
        // Cooldowns are checked only after the bell, passage and callbox branches, so they
        // throttle tickets and inspections alone.
        if (cooldowns.TryGetValue(id, out float cooled) && Time.time < cooled) return;
        if (id >= 100 && id <= 102)
        {
            // A ticket already punched is not broadcast again; Apply also guards against
            // duplicates.
            if (tickets.Contains(id)) return;
            Plugin.Instance.Broadcast(Ticket, id, sender);
        }
        else if (id >= 0 && id < plan.Rooms.Length)
        {
            // The 13.4-second hold covers the 1.4-second attendant approach plus the 12-second
            // stay in Inspection.
            cooldowns[id] = Time.time + 18;
            detained[sender] = Time.time + 13.4f;
            Plugin.Instance.Broadcast(InspectionStart, id, sender);
        }
    }

    /// <summary>
    /// Runs on every client for each broadcast event. Kind codes: 1 inspection, 2 ticket, 3
    /// blackout, 4 train, 5 release, 7 attendant, 8, 9 and 10 service, plus the passage
    /// kinds.
    /// </summary>
    internal void Apply(int kind, int id, ulong player)
    {
        if (!ready) return;
        Plugin.Log.LogDebug("Station event applied: kind=" + kind + "; id=" + id + "; player=" + player);
        if (kind == PassageOpen || kind == PassageClose) { ApplyPassageDoor(kind, id); return; }
        if (kind == ServiceStart || kind == ServiceStop || kind == ServiceChime) { ApplyService(kind, id); return; }
        // Inspections run only for rooms with inspection controls, and every client records the
        // same 18-second cooldown the server set.
        if (kind == InspectionStart && inspectionControls.ContainsKey(id)) { inspectionReadyAt[id] = Time.time + 18f; cooldowns[id] = Time.time + 18; StartCoroutine(Inspection(id, player)); return; }
        if (kind == Ticket && id >= 100 && id <= 102)
        {
            // A false result from Add means the ticket was already punched, so repeated events
            // neither redeem nor chime twice.
            if (!tickets.Add(id)) return;
            returnService.Redeem(id);
            UpdateCallboxLabels();
            Sound(chime, buttons[id], .45f);
            // On the third ticket the board switches to its final text and a label goes into the
            // room holding ticket 2; First throws if no room has that ticket.
            if (tickets.Count == 3)
            {
                board.text = "SERVICE RESTORED\nNEXT STOP: 71-GORDION\nTHANK YOU, GREAT ASSET.";
                var thirdTicketRoom = plan.Rooms.First(r => r.Ticket == 2);
                Label("THE COMPANY DOES NOT REIMBURSE\nTRAVEL BETWEEN PLANES OF EXISTENCE.", W(thirdTicketRoom.X, 3, thirdTicketRoom.Z + thirdTicketRoom.Depth / 2 - .32f), 0, 2.8f, Color.cyan);
                if (Local() != null && InStation(Local())) HUDManager.Instance.DisplayTip("Transit authority", "All three tickets punched. Your commute has been expensed.", false, false, "P0");
            }
        }
        else if (kind == Blackout && id >= 0) { blackoutUntil = Time.time + 9; boardUntil = Time.time + 10; Sound(breath, W(plan.Rooms[id % plan.Rooms.Length].X, 2, plan.Rooms[id % plan.Rooms.Length].Z), .5f); board.text = "SIGNAL LOST\nREMAIN WITH YOUR ORIGINAL CREW"; }
        else if (kind == Train && id >= 0)
        {
            // Event ids wrap modulo the link count, so any non-negative id picks a link; the train
            // starts at room A facing room B.
            var l = plan.Links[id % plan.Links.Count];
            var a = plan.Rooms[l.A]; var b = plan.Rooms[l.B];
            trainFrom = W(a.X, 0, a.Z); trainTo = W(b.X, 0, b.Z);
            train.transform.position = trainFrom; train.transform.rotation = Quaternion.LookRotation(trainTo - trainFrom);
            // Update moves the train from trainFrom to trainTo over 4 seconds and then hides it.
            trainStarted = Time.time; boardUntil = Time.time + 8; train.SetActive(true); Sound(rumble, (trainFrom + trainTo) / 2 + Vector3.up, .6f);
            board.text = "00:00 / SERVICE ARRIVING\nDO NOT MAKE EYE CONTACT";
        }
        else if (kind == Watcher && id >= 0 && id < plan.Rooms.Length)
        {
            // A temporary attendant stands at the room center, turned by the room's variant in
            // 90-degree steps, and is destroyed after 6 seconds.
            var r = plan.Rooms[id]; var c = Conductor(W(r.X, 0, r.Z), Quaternion.Euler(0, r.Variant * 90f, 0)); Sound(chime, c.transform.position, .35f); Destroy(c, 6);
            board.text = "PASSENGER COUNT DOES NOT MATCH\nDO NOT FOLLOW THE ATTENDANT"; boardUntil = Time.time + 8;
        }
        else if (kind == Return && Local() != null && Local().actualClientId == player) Release();
    }

    /// <summary>
    /// Coroutine run on every client: the attendant rises in front of the button, then only the
    /// requesting client teleports its own player to the holding area if that player is alive, in
    /// the station and within 8 units of the button. The return point is just in front of the
    /// button, and the actor is removed afterwards either way.
    /// </summary>
    private IEnumerator Inspection(int id, ulong player)
    {
        Vector3 pos = buttons[id];
        if (Local() != null && Local().actualClientId == player) HUDManager.Instance.DisplayTip("Inspection requested", "The attendant is arriving. Inspection lasts 12 seconds, then you return automatically.", false, false, "P0");
        Sound(breath, pos, .6f);
        var actor = Conductor(pos + new Vector3(0, -1.5f, 1.1f), Quaternion.Euler(0, 180, 0));
        float begin = Time.time;
        // t runs from 0 to 1 over 1.4 seconds, sliding the actor from 1.1 to 1.8 units out from
        // the button.
        while (Time.time - begin < 1.4f) { float t = (Time.time - begin) / 1.4f; actor.transform.position = pos + new Vector3(0, -1.09f, 1.1f + t * .7f); yield return null; }
        var p = Local();
        if (p != null && p.actualClientId == player && !p.isPlayerDead && InStation(p) && Vector3.Distance(p.transform.position, pos) < 8f)
        {
            localReturn = pos + new Vector3(0, -.94f, 2f); localRelease = Time.time + 12; localDetained = true;
            p.TeleportPlayer(W(1000, .2f, 19), false, 0, false, true);
            // These flags are set so the game treats the teleported player as inside the facility
            // rather than in the ship or elevator.
            p.isInsideFactory = true; p.isInElevator = false; p.isInHangarShipRoom = false;
            HUDManager.Instance.DisplayTip("Ticket inspection", "Automatic return in 12 seconds. The return bell becomes available after 5 seconds.", true, false, "P0");
        }
        Destroy(actor);
    }

    /// <summary>
    /// Builds the attendant from boxes under one root; the part helper re-parents each box and
    /// places it at a local offset, so moving or destroying the root moves or destroys the whole
    /// figure.
    /// </summary>
    private GameObject Conductor(Vector3 position, Quaternion rotation)
    {
        var root = new GameObject("The Conductor"); root.transform.SetParent(transform, false); root.transform.position = position; root.transform.rotation = rotation;
        Action<string, Vector3, Vector3, Material> part = (name, p, scale, mat) => { var o = Box(name, Vector3.zero, scale, mat, false); o.transform.SetParent(root.transform, false); o.transform.localPosition = p; };
        part("Long coat", new Vector3(0, 1.4f, 0), new Vector3(.7f, 2.2f, .35f), dark); part("Featureless face", new Vector3(0, 2.75f, 0), new Vector3(.42f, .55f, .3f), white); part("Cap", new Vector3(0, 3.08f, 0), new Vector3(.7f, .12f, .55f), dark); part("Ticket mouth", new Vector3(0, 2.62f, -.16f), new Vector3(.28f, .06f, .03f), dark);
        // s takes -1 and 1, mirroring the arms and eyes across the figure's center.
        for (int s = -1; s <= 1; s += 2) { part("Gloved arm", new Vector3(s * .5f, 1.3f, 0), new Vector3(.14f, 2.4f, .15f), dark); part("Eye", new Vector3(s * .11f, 2.85f, -.16f), new Vector3(.045f, .04f, .02f), amber); }
        return root;
    }

    /// <summary>
    /// The station counts as a band from 10 below to 15 above Origin.y, and the player must also be
    /// flagged inside the facility.
    /// </summary>
    private bool InStation(PlayerControllerB p) => p.isInsideFactory && p.transform.position.y < Origin.y + 15 && p.transform.position.y > Origin.y - 10;
    private bool InRedRoom(PlayerControllerB p) => Mathf.Abs(p.transform.position.x - 1000) < 7 && Mathf.Abs(p.transform.position.z - 24) < 10 && InStation(p);
    /// <summary>
    /// Teleports back only while still detained, alive and inside the holding room; the detained
    /// flag is cleared in every case.
    /// </summary>
    private void Release() { var p = Local(); if (localDetained && p != null && !p.isPlayerDead && InRedRoom(p)) p.TeleportPlayer(localReturn, false, 0, false, true); localDetained = false; }

    private void Update()
    {
        if (!ready) return;
        var p = Local();
        if (localDetained && p != null)
        {
            // Dying or leaving the holding room by other means ends the detention without a
            // teleport.
            if (p.isPlayerDead || !InRedRoom(p)) localDetained = false;
            else if (Time.time >= localRelease || StartOfRound.Instance.shipIsLeaving) Release();
        }
        UpdateDecorations();
        UpdateAmbience();
        UpdateReturnService(); UpdatePassageDoors(); UpdateInspectionLabels();
        bool blackedOut = Time.time < blackoutUntil;
        foreach (var l in lights) if (l != null) l.enabled = !blackedOut;
        // A boardUntil of 0 means no pending reset; otherwise the board falls back to the final
        // text once all three tickets are punched, or to the idle text.
        if (boardUntil > 0 && Time.time >= boardUntil) { boardUntil = 0; board.text = tickets.Count == 3 ? "SERVICE RESTORED\nNEXT STOP: 71-GORDION\nTHANK YOU, GREAT ASSET." : "PLATFORM 0\nLAST SERVICE   00:00\nDESTINATION: HOME"; }
        if (train.activeSelf) { float f = Time.time - trainStarted; train.transform.position = Vector3.Lerp(trainFrom, trainTo, f / 4); if (f > 4) train.SetActive(false); }
        // Everything below runs only on the server, outside the ship phase, once nextEvent has
        // passed.
        if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsServer || Time.time < nextEvent || StartOfRound.Instance == null || StartOfRound.Instance.inShipPhase || StartOfRound.Instance.shipIsLeaving) return;
        // With nobody alive in the station, the check is retried after 5 seconds instead of the
        // full interval.
        if (!StartOfRound.Instance.allPlayerScripts.Any(x => x != null && x.isPlayerControlled && !x.isPlayerDead && InStation(x))) { nextEvent = Time.time + 5; return; }
        // The previous kind is excluded, so the same ambient event never occurs twice in a row;
        // the pool holds all three kinds while lastEvent is none of them.
        int[] kinds = { Train, Blackout, Watcher }; var pool = kinds.Where(e => e != lastEvent).ToArray(); lastEvent = pool[events.Next(pool.Length)];
        // Train events target a link index and the other kinds a room index.
        Plugin.Instance.Broadcast(lastEvent, events.Next(lastEvent == Train ? plan.Links.Count : plan.Rooms.Length), 0);
        // Next(35) yields 0 to 34, so the next event comes 65 to 99 seconds later.
        nextEvent = Time.time + 65 + events.Next(35);
    }

    /// <summary>
    /// Synthesizes a mono 22050 Hz clip; 2 seconds gives 44100 samples. The envelope fades in over
    /// the first 0.2 seconds and out over the last third of a second. Mode 0 plays four falling
    /// notes, 0.5 seconds each with decay (at t = 1.2 the note index is 2, 293.66 Hz); mode 1 is a
    /// wavering 48 Hz hum with noise; other modes are noise over a falling tone. The RNG is seeded
    /// per mode, so each clip is identical on every run.
    /// </summary>
    private AudioClip Tone(string name, float length, int mode)
    {
        int n = (int)(length * 22050); var data = new float[n]; var rng = new System.Random(1977 + mode); double[] notes = { 440, 349.23, 293.66, 220 };
        for (int i = 0; i < n; i++)
        {
            double t = i / 22050.0, e = Math.Min(t * 5, 1) * Math.Min((length - t) * 3, 1), s;
            if (mode == 0) { int note = Math.Min(3, (int)(t / .5)); double u = t % .5; s = Math.Sin(t * notes[note] * Math.PI * 2) * Math.Exp(-u * 7) * .3; }
            else if (mode == 1) s = (Math.Sin(t * 48 * Math.PI * 2) * .18 + (rng.NextDouble() * 2 - 1) * .08) * (.7 + .3 * Math.Sin(t * 11));
            else s = (rng.NextDouble() * 2 - 1) * .1 + Math.Sin(t * (90 - t * 12) * Math.PI * 2) * .12;
            data[i] = (float)(s * e);
        }
        // Clips are tracked so OnDestroy can free them.
        var clip = AudioClip.Create(name, n, 1, 22050, false); clip.SetData(data, 0); clips.Add(clip); return clip;
    }

    /// <summary>
    /// Plays a one-shot fully 3D sound with linear rolloff from 3 to 65 units; its object is
    /// destroyed 0.2 seconds after the clip ends.
    /// </summary>
    private void Sound(AudioClip clip, Vector3 position, float volume)
    {
        var o = new GameObject("Station sound"); o.transform.SetParent(transform, false); o.transform.position = position;
        var source = o.AddComponent<AudioSource>(); source.clip = clip; source.volume = volume; source.spatialBlend = 1; source.minDistance = 3; source.maxDistance = 65; source.rolloffMode = AudioRolloffMode.Linear; source.Play(); Destroy(o, clip.length + .2f);
    }

    internal void Restore()
    {
        // The restored flag makes repeat calls do nothing; coroutines stop first so no inspection
        // teleports a player after teardown.
        if (restored) return; restored = true; ready = false; StopAllCoroutines(); Release(); ClearServiceRoute();
        // Undo actions run in reverse order, so if one transform was moved twice its first
        // recorded position is applied last.
        for (int i = restores.Count - 1; i >= 0; i--) restores[i]();
        restores.Clear();
        foreach (var s in GetComponents<NavMeshSurface>()) s.RemoveData();
    }

    /// <summary>
    /// Calls Restore, a no-op if it already ran, then destroys the generated materials and clips.
    /// </summary>
    private void OnDestroy() { Restore(); foreach (var m in materials) if (m != null) Destroy(m); foreach (var c in clips) if (c != null) Destroy(c); DisposeDetails(); }

    private void SurfaceDetails(StationPlan.Room r, int index)
    {
        // The generator is seeded from Seed and the room index, so a room's details come out the
        // same wherever the same Seed is used; MaintenanceDetails draws from it first, so changing
        // the call order changes every value drawn afterwards.
        var rng = StationPlan.CreateRandom(Seed, 0x53444600u + (uint)index * 7919u);
        MaintenanceDetails(r, index, rng); AuthoredRoomProps(r, index);
        for (int side = 0; side < 4; side++)
        {
            // Sides 0 and 1 run along the width with yaw 0, sides 2 and 3 along the depth with yaw
            // 90.
            float length = side < 2 ? r.Width : r.Depth, yaw = side < 2 ? 0 : 90;
            for (int unit = 0; unit < 2; unit++)
            {
                // Two panels per wall, 2.2 units in from each end: a 12-unit wall puts them at
                // -3.8 and 3.8.
                float along = (unit == 0 ? -1 : 1) * (length * .5f - 2.2f);
                var service = WallPoint(r, side, along, 2.6f, .48f);
                DBox(service, new Vector3(1.05f, .65f, .035f), concrete, yaw);
                for (int tileIndex = 0; tileIndex < 4; tileIndex++) DBox(service + Quaternion.Euler(0, yaw, 0) * new Vector3(-.4f + tileIndex * .25f, (tileIndex % 2 == 0 ? 1 : -1) * .22f, 0), new Vector3(.19f, .12f, .045f), tile, yaw);
                // Three rust streaks of random height from 0.35 to 1.05 hang from just under each
                // panel.
                for (int streak = 0; streak < 3; streak++) { float h = 0.35f + (float)rng.NextDouble() * .7f; DBox(WallPoint(r, side, along - .3f + streak * .28f, 2.22f - h * .5f, .49f), new Vector3(.035f + streak * .014f, h, .012f), rust, yaw); }
            }
        }
        for (int track = -1; track <= 1; track += 2)
        {
            // Two floor plates, each 2.2 units in from one side wall, with four corner bolts and
            // five randomly sized and rotated marks.
            var pos = W(r.X + track * (r.Width * .5f - 2.2f), .033f, r.Z + 1.6f);
            DBox(pos, new Vector3(1.35f, .025f, 2.05f), rust, 0);
            for (int boltX = -1; boltX <= 1; boltX += 2) for (int boltZ = -1; boltZ <= 1; boltZ += 2) DBox(pos + new Vector3(boltX*.55f,.022f,boltZ*.87f), new Vector3(.065f,.02f,.065f), dark, 0);
            for (int mark = 0; mark < 5; mark++) DBox(W(r.X + track*(r.Width*.5f-.8f-(float)rng.NextDouble()), .045f, r.Z + 4 + mark*.24f), new Vector3(.12f + (float)rng.NextDouble()*.14f, .04f, .17f), tile, rng.Next(180));
        }
        float wx = r.X - r.Width * .5f + .65f, wz = r.Z - 3;
        DBox(W(wx, 3.8f, wz), new Vector3(.28f, .6f, .7f), dark, 0);
        // Each of three bars carries a six-segment cable running 1.8 units in x and 2.5 in z,
        // sagging by sin(f·π)·0.28, which is deepest at the middle segment.
        for (int bar = 0; bar < 3; bar++) { float z = wz - .23f + bar * .23f; Rod(W(wx, 4.08f, z), W(wx, 4.3f, z), .1f, tile); var point = W(wx, 4.3f, z); for (int segment = 1; segment <= 6; segment++) { float f = segment / 6f; var next = W(wx + 1.8f * f, 4.3f - Mathf.Sin(f * Mathf.PI) * .28f, z + 2.5f * f); Rod(point, next, .027f, dark); point = next; } }
    }

    private void MaintenanceDetails(StationPlan.Room r, int index, System.Random random)
    {
        // Even room indices use side 2 and odd ones side 3; the cluster sits 2.4 units from one
        // end of that wall.
        int side = 2 + index % 2; float yaw = 90, along = -r.Depth * .5f + 2.4f;
        var duct = WallPoint(r,side,along,.06f,1.15f); DBox(duct,new Vector3(.65f,.035f,1.45f),dark,0);
        for (int vane = 0; vane < 12; vane++) DBox(duct+new Vector3(0,.028f,-.63f+vane*.115f),new Vector3(.58f,.028f,.038f),rust,0);
        for (int rail = -1; rail <= 1; rail += 2) DBox(duct+new Vector3(rail*.3f,.025f,0),new Vector3(.045f,.03f,1.42f),enamel,0);
        var pipe = WallPoint(r,side,along,.55f,.68f); Rod(pipe,pipe+Vector3.up*(r.Height-1.05f),.13f,rust);
        // Pipe junctions start at 0.35 and repeat every 1.65 units while below Height - 1.1; a
        // 5-unit room gets them at 0.35, 2.0 and 3.65.
        for (float junction=.35f; junction<r.Height-1.1f; junction+=1.65f){var c=pipe+Vector3.up*junction;Rod(c,c+Vector3.up*.16f,.21f,dark);DBox(WallPoint(r,side,along,.6f+junction,.45f),new Vector3(.35f,.16f,.08f),rust,yaw); for(int bolt=-1;bolt<=1;bolt+=2)DBox(WallPoint(r,side,along+bolt*.12f,.6f+junction,.51f),new Vector3(.045f,.045f,.04f),brass,yaw);}
        var valve = WallPoint(r,side,along,.8f,.94f); Rod(pipe+Vector3.up*.25f,valve,.11f,rust); DBox(valve,new Vector3(.19f,.19f,.07f),dark,yaw);
        // Five tally marks of random height from 0.3 to 0.95 beside the valve consume five more
        // random draws.
        for (int ticks=0;ticks<5;ticks++){float h=.3f+(float)random.NextDouble()*.65f;DBox(WallPoint(r,side,along-.28f+ticks*.11f,h*.5f+.2f,.42f),new Vector3(.025f,h,.012f),dark,yaw);}
        var chart = WallPoint(r,side,along+1.2f,2.1f,.48f); DBox(chart,new Vector3(.53f,.74f,.025f),paper,yaw);
        for (int line=0;line<6;line++)DBox(WallPoint(r,side,along+1.2f,2.32f-line*.075f,.505f),new Vector3(line==0?.37f:.22f+line%3*.05f,.014f,.006f),dark,yaw);
        for (int pin=-1;pin<=1;pin+=2)DBox(WallPoint(r,side,along+1.2f+pin*.17f,2.43f,.515f),new Vector3(.035f,.035f,.012f),rust,yaw);
        // Four floor marks step 0.38 along z and 0.14 along x, each turned 17 degrees more than
        // the last, from 20 to 71.
        for (int foot=0;foot<4;foot++){float fz=r.Z-r.Depth*.5f+1.1f+foot*.38f;DBox(W(r.X+r.Width*.5f-2.8f+foot*.14f,.031f,fz),new Vector3(.02f,.008f,.46f),dark,20+foot*17);}
    }
}
