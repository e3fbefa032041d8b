/*
 * Builds and runs two station features: sliding bulkheads in the passages between rooms, and a
 * timed Return Service that lays teal arrows from a callbox room back to the main exit. The same
 * file also holds the geometry and material helpers and the Build sequence that calls the builders
 * in order. Player actions go through Plugin.Instance.Request, and the server sends out state
 * changes with Plugin.Instance.Broadcast. The Apply methods change local state, while the Update
 * methods animate the doors and, on the server only, send automatic opens, chimes and service
 * stops. Timing for the service uses ServiceTime, so every client counts from the same clock.
 */
using DunGen;
using DunGen.Graph;
using GameNetcodeStuff;
using LethalLevelLoader;
using Unity.AI.Navigation;
using Unity.Netcode;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;

namespace PlatformZero
{
    public sealed partial class Station : MonoBehaviour
    {
        /// <summary>
        /// Set first in Build; the station plan and the random events come from it, and so does the
        /// choice of passages that get no bulkhead.
        /// </summary>
        public int Seed { get; private set; }

        /// <summary>
        /// Places one bulkhead per plan link, with rails, two control boxes, labels, a motor
        /// housing and ribs. Each door is stored in bulkheads and buttons under its id.
        /// </summary>
        void BuildPassageDoors()
        {
            doorGrind = BuildDoorSound();
            int n = 0;
            foreach(StationPlan.Link link in plan.Links)
            {
                // The id is taken from the link index before the skip test, so a skipped link
                // still uses up its id and the other doors keep fixed ids.
                int id = PassageDoorBase + n++;
                // n is already incremented here, so roughly one link in five gets no door, and
                // which one depends on the seed. For example, with Seed 7 (7 % 5 = 2) it skips
                // when n is 3, 8, 13…, which means links 2, 7, 12… have no door.
                if ((n + (uint)Seed % 5) % 5 == 0) continue;
                StationPlan.Room a = plan.Rooms[link.A], b = plan.Rooms[link.B];
                bool alongX = a.Z == b.Z;
                // first is the room with the lower coordinate along the link axis. face1 is its
                // far wall and face2 is the near wall of second. For example, first X 0 and Width
                // 10 give face1 5, and second X 14 and Width 6 give face2 11, so the door center
                // lands at x 8.
                StationPlan.Room first = alongX ? (a.X < b.X ? a : b) : (a.Z < b.Z ? a : b), second = first == a ? b : a;
                float face1 = alongX ? first.X + first.Width / 2f : first.Z + first.Depth / 2f, face2 = alongX ? second.X - second.Width / 2f : second.Z - second.Depth / 2f;
                Vector3 center = W(alongX ? (face1 + face2) / 2f : a.X, 0 , alongX ? a.Z : (face1 + face2) / 2f);
                Quaternion rotation = Quaternion.Euler(0, alongX ? 90 : 0, 0);
                // The panel is 0.42 m narrower than the opening, which leaves room for the guide
                // rails placed just outside its edges.
                float width = link.Width - 0.42f;
                var panel = Box($"Transit bulkhead {id}", center + Vector3.up * 1.75f, new Vector3(width, 3.5f, 0.22f), enamel);
                panel.transform.rotation = rotation;
                // The collider starts off. UpdatePassageDoors later switches it from the door's
                // Fraction.
                var collider = panel.GetComponent<Collider>(); collider.enabled = false;
                bulkheads.Add(id, new Bulkhead { Panel = panel.transform, Collider = collider, Center = center, Rotation = rotation, Width = width });
                buttons.Add(id, center + Vector3.up * 1.4f);
                // The lambda captures this iteration's id, so each panel requests its own id.
                AddInteraction(panel, "Open / close bulkhead : [E]", (PlayerControllerB p) => { if (p == Local()) Plugin.Instance.Request(id); });
                for (int side = -1; side <= 1; side += 2)
                {
                    var rail = Box("Bulkhead guide rail", center + rotation * new Vector3(side * (width / 2f + 0.07f), 1.8f, 0), new Vector3(0.16f, 3.6f, 0.5f), rust); rail.transform.rotation = rotation;
                    var control = Box("Bulkhead control", center + rotation * new Vector3(width / 2f - 0.3f, 1.3f, side * 0.4f), new Vector3(0.38f, 0.65f, 0.18f), dark, false); control.AddComponent<BoxCollider>(); control.transform.rotation = rotation;
                    AddInteraction(control, "Open / close bulkhead : [E]", (PlayerControllerB p) => { if (p == Local()) Plugin.Instance.Request(id); });
                    DBox(control.transform.position + rotation * new Vector3(0, 0, side * 0.11f), new Vector3(.15f,.15f,.025f), white, alongX ? 90 : 0);
                    // n is 1-based after the increment, so the door with id PassageDoorBase + 2 is
                    // labelled BULKHEAD 03.
                    Label("BULKHEAD " + n.ToString("00") + " / MANUAL RELEASE", center + Vector3.up * 3.95f + rotation * new Vector3(0, 0, side * 0.3f), (alongX ? 90 : 0) + (side > 0 ? 180 : 0), 1.25f, new Color(.7f,.69f,.61f));
                }
                var housing = Box("Shutter motor housing", center + Vector3.up * 4, new Vector3(link.Width, 1, 0.65f), dark); housing.transform.rotation = rotation;
                // Fourteen ribs, seven rows on each face of the panel.
                for (int row = 0; row < 7; row++) for (int side = -1; side <= 1; side += 2)
                {
                    var rib = Box("Shutter reinforcement", Vector3.zero, new Vector3(width - 0.12f, 0.09f, 0.05f), rust, false);
                    // The ribs are children of the scaled panel, so local values are divided by
                    // the panel size (3.5 tall, 0.22 deep). For example, 0.09 / 3.5 = 0.0257 and
                    // 0.05 / 0.22 = 0.227. The rows run from -1.45 m to +1.43 m around the panel
                    // center.
                    rib.transform.SetParent(panel.transform, false); rib.transform.localPosition = new Vector3(0, (-1.45f + row * 0.48f) / 3.5f, side * 0.14f / 0.22f); rib.transform.localScale = new Vector3((width - 0.12f) / width, 0.025714288f, 0.22727273f);
                }
            }
            FlushDetails("Bulkhead controls"); Plugin.Log.LogInfo($"Platform Zero bulkheads: {bulkheads.Count} operational doors across {plan.Links.Count} passages.");
        }

        /// <summary>
        /// True if a living, controlled player is within 1.5 m of the door plane or a living enemy
        /// is within 3 m. Missing round singletons count as nobody present.
        /// </summary>
        bool ThresholdOccupied(Bulkhead door)
        {
            if (StartOfRound.Instance != null && StartOfRound.Instance.allPlayerScripts.Any(p => p != null && p.isPlayerControlled && !p.isPlayerDead && NearThreshold(door, p.transform.position, 1.5f))) return true;
            return RoundManager.Instance != null && RoundManager.Instance.SpawnedEnemies.Any(e => e != null && !e.isEnemyDead && NearThreshold(door, e.transform.position, 3));
        }

        bool NearThreshold(Bulkhead door, Vector3 point, float depth)
        {
            // Moves the point into the door's own frame: x runs along the panel, z through it, and
            // y is height. It then tests a box 1 m wider than the panel on each side.
            Vector3 local = Quaternion.Inverse(door.Rotation) * (point - door.Center);
            return Mathf.Abs(local.x) < door.Width / 2f + 1 && Mathf.Abs(local.z) < depth && Mathf.Abs(local.y) < 5;
        }

        void RequestPassageDoor(int id, ulong sender)
        {
            // Unknown ids and doors still in their 1.8 s cooldown ignore the request.
            if (!bulkheads.TryGetValue(id, out Bulkhead door) || Time.time < door.NextUse) return;
            // An open door is not allowed to close on someone standing in it. Opening is always
            // allowed.
            if (door.Open && ThresholdOccupied(door)) return;
            Plugin.Instance.Broadcast(door.Open ? PassageClose : PassageOpen, id, sender);
        }

        void ApplyPassageDoor(int kind, int id)
        {
            if (!bulkheads.TryGetValue(id, out Bulkhead door)) return;
            // Any kind other than PassageOpen closes the door. The cooldown starts here, so it
            // runs on every peer that applies the broadcast.
            door.Open = kind == PassageOpen; door.NextUse = Time.time + 1.8f;
            Sound(doorGrind, door.Center + Vector3.up * 1.7f, 0.55f);
            // The door makes game noise with a 16 m range, so sound-reactive enemies can hear it.
            if (RoundManager.Instance != null) RoundManager.Instance.PlayAudibleNoise(door.Center, 16, 0.6f);
            Plugin.Log.LogInfo($"Bulkhead {id}{(door.Open ? " opening" : " closing")}");
        }

        void UpdatePassageDoors()
        {
            // Only the server sends the automatic reopen broadcasts below, but every peer animates
            // the doors.
            bool authority = NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;
            // One shared timer limits the occupancy scans to every 0.25 s for all doors together,
            // not each frame.
            bool check = Time.time >= nextDoorCheck; if (check) nextDoorCheck = Time.time + 0.25f;
            foreach (var pair in bulkheads)
            {
                Bulkhead door = pair.Value;
                // A door that is closing but still partly raised, with someone in its threshold,
                // is reopened. In that frame its panel does not move.
                if (check && !door.Open && ThresholdOccupied(door) && door.Fraction > 0f)
                { if (authority) Plugin.Instance.Broadcast(PassageOpen, pair.Key, 0); }
                else
                {
                    // On the server, a living enemy within 5 m of a closed door also makes it
                    // open.
                    if (authority && check && !door.Open && RoundManager.Instance != null && RoundManager.Instance.SpawnedEnemies.Any(e => e != null && !e.isEnemyDead && NearThreshold(door, e.transform.position, 5))) Plugin.Instance.Broadcast(PassageOpen, pair.Key, 0);
                    // A full travel from 0 to 1 takes about 0.95 s. The panel rises up to 3.65 m
                    // above its closed height.
                    door.Fraction = Mathf.MoveTowards(door.Fraction, door.Open ? 1 : 0, Time.deltaTime / 0.95f);
                    door.Panel.position = door.Center + Vector3.up * (1.75f + door.Fraction * 3.65f);
                    // The panel blocks until it is at least 98% raised. A half-open door still
                    // collides.
                    door.Collider.enabled = door.Fraction < 0.98f;
                }
            }
        }

        /// <summary>
        /// Makes one second of mono audio at 22050 Hz. The fixed seed gives every client the same
        /// clip. sin(πt) fades the rolling noise in and out over the second, and the loss term is a
        /// noise burst that dies away fast (e^-45t) at the start.
        /// </summary>
        AudioClip BuildDoorSound()
        {
            const int rate = 22050;
            float[] s = new float[rate];
            System.Random noise = new(1977);
            for(int i=0;i<s.Length;i++)
            {
                float t = i / (float)rate;
                double roll = (noise.NextDouble()*2-1) * 0.18 + Math.Sin(t*530) * 0.12 + Math.Sin(t*791) * 0.055;
                double loss = (noise.NextDouble()*2-1) * Math.Exp(-t*45) * 0.5;
                s[i] = (float)(roll * Math.Sin(Math.PI * t) + loss);
            }
            AudioClip clip = AudioClip.Create("Bulkhead worn rollers", s.Length, 1, rate, false); clip.SetData(s, 0); clips.Add(clip); return clip;
        }

        /// <summary>
        /// Uses network server time when a NetworkManager exists, so expiry and countdowns agree
        /// across clients. Otherwise it falls back to local game time.
        /// </summary>
        double ServiceTime => NetworkManager.Singleton == null ? Time.time : NetworkManager.Singleton.ServerTime.Time;

        void BuildCallbox(StationPlan.Room r, int index)
        {
            // The callbox sits 5 m along x from the room center, just inside the room's low-z
            // wall. ApplyService starts its first arrow from this same spot.
            float x = r.X + 5, z = r.Z - r.Depth / 2f + .65f;
            var box = Box("Return Service callbox", W(x,1.35f,z), new Vector3(1.1f,1.9f,.5f), enamel);
            AddButton(box, CallboxBase + index, "Call Return Service : [E]");
            DBox(W(x,1.85f,z+.28f),new Vector3(.88f,.6f,.07f),dark,0); DBox(W(x,1.85f,z+.33f),new Vector3(.68f,.035f,.02f),teal,0);
            for(int i=0;i<5;i++) DBox(W(x,1.3f+i*.07f,z+.29f),new Vector3(.65f,.025f,.025f),dark,0);
            Rod(W(x-.32f,.85f,z+.28f),W(x-.32f,.85f,z+.4f),.18f,brass); DBox(W(x+.14f,.9f,z+.3f),new Vector3(.38f,.055f,.04f),dark,0);
            for(int sx=-1;sx<=1;sx+=2) for(int sz=-1;sz<=1;sz+=2) DBox(W(x+sx*.45f,1.35f+sz*.82f,z+.29f),Vector3.one*.07f,brass,0);
            Rod(W(x,2.3f,z),W(x,r.Height-.3f,z),.065f,rust); DBox(W(x,3.05f,z+.25f),new Vector3(5.6f,1.1f,.07f),dark,0);
            for(int sy=-1;sy<=1;sy+=2) DBox(W(x,3.05f+sy*.55f,z+.3f),new Vector3(5.65f,.055f,.08f),brass,0);
            // The empty status label is kept in serviceLabels so UpdateCallboxLabels can rewrite
            // every callbox together.
            var label = Label("",W(x,3.05f,z+.31f),180,1.2f,new Color(.4f,1,.85f)); label.rectTransform.sizeDelta = new Vector2(7,1.5f);
            serviceLabels.Add(label); Label("FOLLOW TEAL ARROWS / 60 SECONDS\nCHIMES ATTRACT SOUND-REACTIVE CREATURES\nPUNCH TICKETS TO REFILL / SHARED BY CREW",W(x,4.25f,z+.3f),180,.95f,Color.white);
            UpdateCallboxLabels();
        }

        void UpdateCallboxLabels()
        {
            double now = ServiceTime;
            // The states are checked in order: active, cooling, no tickets, ready. Ceiling rounds
            // up, so 12.3 s left shows as 13s, and Math.Max stops the active countdown from going
            // below 0.
            string state = returnService.ActiveRoom >= 0 ? $"SERVICE ACTIVE / {Math.Max(0,(int)Math.Ceiling(returnService.Expires-now))}s" : now < returnService.ReadyAt ? $"SIGNAL COOLING / {(int)Math.Ceiling(returnService.ReadyAt-now)}s" : returnService.Charges == 0 ? "PUNCH A TICKET TO REFILL" : "PRESS CALLBOX TO REQUEST ROUTE";
            foreach(var label in serviceLabels) label.text = $"RETURN SERVICE / {returnService.Charges} TICKETS\n{state}";
        }

        Mesh ServiceArrow()
        {
            // The arrow mesh is built once and shared by every route segment.
            if (serviceArrow != null) return serviceArrow;
            serviceArrow = new Mesh{name="P0 Return Service arrow"};
            // A flat arrow 1.6 m long on y = 0, pointing toward +z: two triangles form the shaft
            // and one forms the head.
            serviceArrow.vertices = new[] { new Vector3(-.17f,0,-.8f), new Vector3(-.17f,0,.05f), new Vector3(-.55f,0,.05f), new Vector3(0,0,.8f), new Vector3(.55f,0,.05f), new Vector3(.17f,0,.05f), new Vector3(.17f,0,-.8f) };
            serviceArrow.triangles = new[] {0,1,5,0,5,6,2,3,4}; serviceArrow.RecalculateNormals(); serviceArrow.RecalculateBounds(); detailMeshes.Add(serviceArrow); return serviceArrow;
        }

        void RouteSegment(Vector3 from, Vector3 to)
        {
            // Segments shorter than about 0.32 m (squared length 0.1) get no arrows.
            Vector3 d = to-from; if (d.sqrMagnitude < .1f) return;
            var parts = new List<CombineInstance>(); Quaternion rotation = Quaternion.LookRotation(d);
            // Arrows go 1 m from the start and then every 3 m. A 7.5 m segment gets arrows at 1, 4
            // and 7 m, and LookRotation turns each arrow's +z along the segment.
            for(float distance=1; distance<d.magnitude; distance+=3)
            { parts.Add(new CombineInstance{mesh=ServiceArrow(),transform=Matrix4x4.TRS(from + d.normalized*distance-Origin,rotation,Vector3.one)});}
            if (parts.Count == 0) return;
            // Each segment has its own combined mesh. ClearServiceRoute destroys it together with
            // the marker.
            var mesh = new Mesh{name="P0 temporary return route"}; mesh.CombineMeshes(parts.ToArray(),true,true); mesh.RecalculateBounds();
            var route = new GameObject("Return Service / follow arrows"); route.transform.SetParent(transform,false); route.transform.position=Origin; route.AddComponent<MeshFilter>().sharedMesh=mesh;
            var renderer = route.AddComponent<MeshRenderer>(); renderer.sharedMaterial=teal; renderer.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off; routeMarkers.Add(route);
        }

        void ClearServiceRoute()
        {
            // Destroying the GameObject does not free the runtime mesh, so it is destroyed on its
            // own. The null check skips markers that are already destroyed.
            foreach(var marker in routeMarkers) if (marker != null) { Destroy(marker.GetComponent<MeshFilter>().sharedMesh); Destroy(marker); }
            routeMarkers.Clear();
        }

        void ApplyService(int kind,int room)
        {
            // The stop case ignores room, which is why UpdateReturnService can broadcast it with
            // 0.
            if (kind == ServiceStop) { returnService.Stop(); ClearServiceRoute(); UpdateCallboxLabels(); return; }
            if (room < 0 || room >= plan.Rooms.Length) return;
            // A chime sounds at the room center and makes game noise with a 22 m range. It does
            // not touch the route or the timer.
            if (kind == ServiceChime)
            { var r=plan.Rooms[room]; var at=W(r.X,2,r.Z); Sound(chime,at,.5f); if(RoundManager.Instance!=null)RoundManager.Instance.PlayAudibleNoise(at,22,.65f); return; }
            // Any earlier route is cleared before the new one is drawn.
            returnService.AcceptStart(room, ServiceTime); ClearServiceRoute(); serviceRoute=plan.ReturnRoute(room);
            // The first two segments run from the callbox position to the room center. After them
            // come center-to-center segments along serviceRoute, then a leg from the main room
            // center to MainArrival.
            var first=plan.Rooms[room]; RouteSegment(W(first.X+5,.065f,first.Z-first.Depth/2f+1.5f),W(first.X,.065f,first.Z-first.Depth/2f+1.5f));
            RouteSegment(W(first.X,.065f,first.Z-first.Depth/2f+1.5f),W(first.X,.065f,first.Z));
            for(int i=0;i<serviceRoute.Length-1;i++){ StationPlan.Room a=plan.Rooms[serviceRoute[i]],b=plan.Rooms[serviceRoute[i+1]]; RouteSegment(W(a.X,.065f,a.Z),W(b.X,.065f,b.Z)); }
            var main=plan.Rooms[0]; RouteSegment(W(main.X,.065f,main.Z),W(main.X,.065f,main.Z+main.Depth/2f-1.8f));
            RouteSegment(W(main.X,.065f,main.Z+main.Depth/2f-1.8f),new Vector3(MainArrival.x,Origin.y+.065f,MainArrival.z));
            // A zero chime time makes UpdateReturnService ring the first chime on its next server
            // frame.
            serviceChimeIndex=0; nextServiceChime=0; UpdateCallboxLabels();
            // Rooms are shown 1-based, so room index 4 reads as 05.
            if (Local() != null && InStation(Local())) HUDManager.Instance.DisplayTip("Return Service", $"Teal arrows lead from room {room + 1:00} to the main exit for 60 seconds. The chimes can attract creatures.", false, false, "P0");
            Plugin.Log.LogInfo($"Return Service dispatched: room={room}; route={string.Join(",",Array.ConvertAll(serviceRoute,x=>x.ToString()))}; charges={returnService.Charges}");
        }

        void UpdateReturnService()
        {
            double now=ServiceTime; bool authority=NetworkManager.Singleton!=null&&NetworkManager.Singleton.IsServer;
            // The server ends the service when it expires, when the round singleton is missing, or
            // when the ship phase or departure begins.
            if(authority && returnService.ActiveRoom>=0 && (returnService.Expired(now)||StartOfRound.Instance==null||StartOfRound.Instance.inShipPhase||StartOfRound.Instance.shipIsLeaving))Plugin.Instance.Broadcast(ServiceStop,0,0);
            // Every peer refreshes its callbox text once per ServiceTime second.
            if(now>=nextServiceLabel){nextServiceLabel=now+1;UpdateCallboxLabels();}
            if(!authority||returnService.ActiveRoom<0||now<nextServiceChime)return;
            // Every 8 s the server chimes the next room along the route, and the index wraps
            // around to loop over the route.
            nextServiceChime=now+8; Plugin.Instance.Broadcast(ServiceChime,serviceRoute[(serviceChimeIndex++)%serviceRoute.Length],0);
        }

        void IdentitySign(Vector3 center, float yaw, float width, bool large, string subtitle)
        {
            // Builds a dark plaque with top and bottom trim strips and two auto-sized text lines.
            // large switches the size, color and spacing together.
            Quaternion rotation = Quaternion.Euler(0f, yaw, 0f);
            GameObject plate = Box("Platform Zero identity plaque", center, new Vector3(width, large ? 1.65f : 1.05f, 0.12f), dark, false);
            plate.transform.rotation = rotation;

            for (int side = -1; side <= 1; side += 2)
            {
                GameObject beading = Box("Phosphor identity trim", center + Vector3.up * side * (large ? 0.78f : 0.48f), new Vector3(width, 0.055f, 0.08f), large ? amber : teal, false);
                beading.transform.rotation = rotation;
            }

            // The lettering is pushed 0.09 m along the sign's back direction, which clears the
            // plate's 0.06 m half-depth so the text is not hidden inside it.
            Vector3 lettering = center + rotation * Vector3.back * 0.09f;
            TextMeshPro name = Label("PLATFORM ZERO", lettering + Vector3.up * (large ? 0.19f : 0.12f), yaw, large ? 7f : 3.8f, large ? new Color(1f, 0.76f, 0.35f) : new Color(0.35f, 1f, 0.86f));
            name.rectTransform.sizeDelta = new Vector2(width - 0.3f, large ? 0.85f : 0.5f);
            // Auto sizing lets long text shrink, down to size 1, to fit the box instead of
            // overflowing.
            name.enableAutoSizing = true; name.fontSizeMin = 1; name.fontSizeMax = large ? 7 : 3.8f; name.characterSpacing = large ? 4 : 2;

            TextMeshPro message = Label(subtitle, lettering - Vector3.up * (large ? 0.42f : 0.29f), yaw, large ? 2f : 1.35f, Color.white);
            message.rectTransform.sizeDelta = new Vector2(width - 0.3f, 0.35f);
            message.enableAutoSizing = true; message.fontSizeMin = 0.6f; message.fontSizeMax = large ? 2f : 1.35f;
        }

        void EntranceIdentity()
        {
            var entrance = plan.Rooms[0];
            const string arrival = "LAST SERVICE 00:00 / YOU HAVE ARRIVED";
            // Two identical signs face opposite ways 0.15 m apart, so the entrance message reads
            // from both sides.
            IdentitySign(W(entrance.X, 3.85f, entrance.Z + 2.6f), 0, 9.5f, true, arrival);
            IdentitySign(W(entrance.X, 3.85f, entrance.Z + 2.75f), 180, 9.5f, true, arrival);
        }

        /// <summary>
        /// Turns plan coordinates into world positions by offsetting from the station Origin.
        /// </summary>
        Vector3 W(float x, float y, float z) => Origin + new Vector3(x, y, z);
        /// <summary>
        /// The spot 5 m along x from room 0's center and 1.8 m inside its high-z edge. The return
        /// route ends here.
        /// </summary>
        internal Vector3 MainArrival { get { var e=plan.Rooms[0]; return W(e.X+5,.15f,e.Z+e.Depth/2f-1.8f); } }

        internal void Build(RoundManager round)
        {
            // Seed has to be set first because the plan and the events are built from it.
            Seed = StartOfRound.Instance.randomMapSeed;
            plan = new StationPlan(Seed);
            events = StationPlan.CreateRandom(Seed, 324478056u);
            // Moving the station into the dungeon generator's scene ties its lifetime to that
            // scene.
            SceneManager.MoveGameObjectToScene(gameObject, round.dungeonGenerator.gameObject.scene);
            font = FindObjectsOfType<TMP_Text>().Select(t => t.font).FirstOrDefault(f => f != null);
            // Labels cannot be made without a font, so Build stops here rather than building a
            // station with no text.
            if (font == null) throw new InvalidOperationException("No game font available.");
            hand = FindObjectsOfType<InteractTrigger>().Select(t=>t.hoverIcon).FirstOrDefault(s=>s!=null);
            // The materials are created before any geometry, because Box and the builders assign
            // them directly.
            concrete = Mat("Wet concrete", new Color(.17f,.20f,.19f)); tile = Mat("Ivory ceramic", new Color(.43f,.45f,.38f));
            rust = Mat("Oxidized steel", new Color(.21f,.09f,.045f)); dark = Mat("Soot", new Color(.012f,.019f,.022f));
            teal = Mat("Exit phosphor", new Color(.13f,.75f,.62f),3); amber = Mat("Sodium", new Color(1,.48f,.07f),4);
            red = Mat("Alarm", new Color(.75f,.015f,.015f),3); white = Mat("Bone", new Color(.83f,.85f,.67f),1);
            BuildDetailMaterials();
            BuildGalleryMaterials();
            chime = Tone("Four notes after midnight", 2f, 0); rumble = Tone("Empty service", 6, 1); breath = Tone("Ticket inspection", 2.5f, 2);
            BuildPassages();
            for (int i = 0; i < plan.Rooms.Length; i++) BuildRoom(i);
            BuildRedRoom();
            FlushDetails("Detention details");
            // BuildPassageDoors runs before BakeNavigation, so the navigation bake happens after
            // the door geometry exists.
            BuildTrain(); BuildAmbience(); BuildExits(); BuildPassageDoors(); BakeNavigation(); RelocateSpawns();
            Plugin.Log.LogInfo($"Station gallery: {photographCount} archival photographs; {masterpieceCount} masterpieces (independent 1/1000 per room).");
            Plugin.Log.LogInfo($"Station detail pass: {detailPieces} decorative parts combined into {detailDraws} room-local material batches; {detailTextures.Count} original surface maps.");
            Plugin.Log.LogInfo($"Station layout: {plan.Rooms.Length} rooms, {plan.Length}m footprint depth, {plan.Links.Count} passages. {string.Join(", ", plan.Rooms.Select(r => StationPlan.Names[r.Kind]).ToArray())}");
            // The first event comes 45 to 69 s after build. ready is set last, once everything
            // above has finished.
            nextEvent = Time.time + 45 + new System.Random(Seed ^ 1977).Next(25); ready = true;
        }

        Material Mat(string name, Color color, float glow = 0)
        {
            // Colors are muted toward gray first. glow is scaled by 0.14, so a glow of 3 gives
            // emission at 0.42 times the muted color.
            color = StationColor(color);
            glow *= 0.14f;
            Shader shader = Shader.Find("HDRP/Lit");
            // An HDRP/Lit shader is required. Build fails right away if it cannot be found.
            if (shader == null) throw new InvalidOperationException("HDRP/Lit is unavailable.");
            var m = new Material(shader) { name = "P0 " + name };
            m.SetColor("_BaseColor", color);
            m.SetFloat("_Smoothness", 0.28f);
            m.SetFloat("_Metallic", 0);
            m.SetColor("_EmissiveColor", color * glow);
            materials.Add(m);
            return m;
        }

        static Color StationColor(Color color)
        {
            // Keeps 12% of the original hue over a slightly warm gray of the same luminance. Pure
            // red (grayscale 0.299) comes out at about (0.39, 0.26, 0.25).
            float light = color.grayscale;
            return Color.Lerp(new Color(light * 1.02f, light, light * 0.93f, color.a), color, 0.12f);
        }

        GameObject Box(string name, Vector3 position, Vector3 size, Material material, bool solid = true)
        {
            var o = GameObject.CreatePrimitive(PrimitiveType.Cube);
            o.name = name;
            o.transform.SetParent(transform, false);
            o.transform.position = position;
            o.transform.localScale = size;
            int roomLayer = LayerMask.NameToLayer("Room");
            // Falls back to layer 0 when no layer is named Room.
            o.layer = roomLayer < 0 ? 0 : roomLayer;
            o.GetComponent<Renderer>().sharedMaterial = material;
            ApplySurfaceUV(o, size, material);
            // The collider is disabled before Destroy because Destroy only takes effect at the end
            // of the frame, and without this the box would still collide until then.
            if (!solid) { o.GetComponent<Collider>().enabled = false; Destroy(o.GetComponent<Collider>()); }
            return o;
        }
    }
}
