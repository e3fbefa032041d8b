/*
 * Builds decorative geometry for the station from primitive shapes. It covers frame trims, rings
 * of fragments, corner cuts or piers for shaped rooms, passage trim, a themed set piece for each
 * room kind from 20 to 43, and fixtures for transit rooms. Room kinds outside that range are
 * handed to BuildIdentityRoom or BuildExpansionRoom. Animate records an object's current pose in
 * movingDecorations. UpdateDecorations later rebuilds each recorded pose from that base, but only
 * near the local player. Animate must therefore run after an object's final position and rotation
 * are set, or the update will snap it back to the earlier pose.
 */
using UnityEngine;

namespace PlatformZero;

public sealed partial class Station : MonoBehaviour
{
    /// <summary>
    /// Outlines a width by height rectangle 0.09 in front of center with edge bars 0.025 outside
    /// the edges and a corner block 0.14 further out. The rare variant swaps the colours and adds
    /// gilded knuckles and studs. A rust cap always hangs 0.38 above the top edge, held by two
    /// rods.
    /// </summary>
    private void FrameDetails(Vector3 center, float width, float height, bool rare)
    {
        var material = rare ? gilding : dark;
        for (int side = -1; side <= 1; side += 2)
        {
            // side takes only -1 and +1, so each pass places one of the vertical bars and one of
            // the horizontal bars.
            DBox(center + new Vector3(side * (width / 2f + .025f), 0, -.09f), new Vector3(.035f, height, .03f), material);
            DBox(center + new Vector3(0, side * (height / 2f + .025f), -.09f), new Vector3(width, .035f, .03f), material);
            for (int vertical = -1; vertical <= 1; vertical += 2)
            {
                var corner = center + new Vector3(side * (width / 2f + .14f), vertical * (height / 2f + .14f), -.13f);
                DBox(corner, new Vector3(.06f, .06f, .035f), rare ? dark : brass);
                if (rare) for (int knuckle = 0; knuckle < 5; knuckle++)
                {
                    // knuckle 0 to 4 gives angles of 0, 22.5, 45, 67.5 and 90 degrees. That makes
                    // a quarter arc of radius 0.1, with side and vertical mirroring it into the
                    // correct corner.
                    float angle = knuckle * Mathf.PI * .5f / 4f;
                    DBox(corner + new Vector3(side * Mathf.Cos(angle) * .1f, vertical * Mathf.Sin(angle) * .1f, -.04f), new Vector3(.055f, .055f, .045f), gilding);
                }
            }
            // Studs start 0.15 inside the left edge and repeat every 0.17 while x < width/2. For
            // width 1.2 that gives x = -0.45, -0.28, -0.11, 0.06, 0.23 and 0.40, so six studs
            // along each of the top and bottom.
            if (rare) for (float x = -width / 2 + .15f; x < width / 2; x += .17f)
                DBox(center + new Vector3(x, side * (height / 2f + .16f), -.13f), new Vector3(.045f, .065f, .04f), gilding);
        }
        // The rods run from the cap down to points at ±0.32 of the width, 0.12 above the top edge,
        // so they form a hanging wire.
        var cap = center + Vector3.up * (height / 2f + .38f) + Vector3.forward * .035f;
        DBox(cap, new Vector3(.09f, .12f, .06f), rust);
        for (int side = -1; side <= 1; side += 2)
            Rod(cap, center + new Vector3(side * width * .32f, height / 2 + .12f, .035f), .013f, dark);
    }

    /// <summary>
    /// Stores the world position and rotation as they stand now as the base pose. Speed is in
    /// degrees per second and Bob is an amplitude in world units. Phase shifts both the bob and the
    /// spin angle.
    /// </summary>
    private void Animate(GameObject obj, Vector3 axis, float speed, float bob, float phase)
    {
        movingDecorations.Add(new MovingDecoration
        {
            Transform = obj.transform,
            Position = obj.transform.position,
            Rotation = obj.transform.rotation,
            Axis = axis,
            Speed = speed,
            Bob = bob,
            Phase = phase
        });
    }

    /// <summary>
    /// Does nothing when there is no local player. Entries whose object has been destroyed are
    /// skipped. The distance test uses the stored base position rather than the current one, and
    /// 3600 is 60 squared, so only decorations within 60 units move.
    /// </summary>
    private void UpdateDecorations()
    {
        var player = Local();
        if (player == null) return;
        float now = Time.time;
        foreach (var decoration in movingDecorations)
        {
            if (decoration.Transform == null) continue;
            if ((player.transform.position - decoration.Position).sqrMagnitude > 3600f) continue;
            // The pose is rebuilt from the stored base each time instead of being added to, so it
            // never drifts. The bob period is 2π/0.6, about 10.5 seconds. For example, speed 5 and
            // phase 2 at time 10 give 5·10 + 2·30 = 110 degrees about the axis.
            decoration.Transform.position = decoration.Position + Vector3.up * (Mathf.Sin(now * .6f + decoration.Phase) * decoration.Bob);
            decoration.Transform.rotation = decoration.Rotation * Quaternion.AngleAxis(now * decoration.Speed + decoration.Phase * 30f, decoration.Axis);
        }
    }

    /// <summary>
    /// Makes a purely visual primitive at a world position with the given scale and shared
    /// material. The collider is disabled at once because Object.Destroy only takes effect at the
    /// end of the frame, and destroying it then removes collision for good.
    /// </summary>
    private GameObject Sculpture(string name, PrimitiveType type, Vector3 position, Vector3 size, Material material)
    {
        var obj = GameObject.CreatePrimitive(type); obj.name = name; obj.transform.SetParent(transform, false);
        obj.transform.position = position; obj.transform.localScale = size; obj.GetComponent<Renderer>().sharedMaterial = material;
        obj.GetComponent<Collider>().enabled = false; UnityEngine.Object.Destroy(obj.GetComponent<Collider>()); return obj;
    }

    /// <summary>
    /// Draws four 0.18-thick bars centred on the rectangle's edges, so they overlap at the corners.
    /// Each corner then gets a brass plate and a smaller dark cap stepped toward -z.
    /// </summary>
    private void Frame(string name, float x, float y, float z, float width, float height, Material material)
    {
        for (int side = -1; side <= 1; side += 2)
        {
            Box(name, W(x + side * width / 2f, y, z), new Vector3(.18f, height, .18f), material);
            Box(name, W(x, y + side * height / 2f, z), new Vector3(width, .18f, .18f), material);
        }
        for (int left = -1; left <= 1; left += 2) for (int top = -1; top <= 1; top += 2)
        {
            DBox(W(x + left * width / 2, y + top * height / 2, z - .12f), new Vector3(.34f, .34f, .08f), brass, 0);
            DBox(W(x + left * width / 2, y + top * height / 2, z - .17f), new Vector3(.085f, .085f, .035f), dark, 0);
        }
    }

    /// <summary>
    /// Tilt 0 lays the twelve fragments flat in the XZ plane, and any other tilt value stands them
    /// upright in XY. Each fragment is 0.5·radius long, slightly shorter than the 2·r·sin(15°) ≈
    /// 0.52·r gap between neighbours, so the ring shows small gaps.
    /// </summary>
    private void Ring(float x, float y, float z, float radius, Material material, int tilt = 0)
    {
        for (int i = 0; i < 12; i++)
        {
            // Each step is 30 degrees, so the twelve fragments close a full circle; the rotation
            // below uses the same 30 degree step.
            float a = i * Mathf.PI / 6;
            var obj = Box("Orbital fragment", W(x + Mathf.Cos(a) * radius, y + (tilt == 0 ? 0 : Mathf.Sin(a) * radius), z + (tilt == 0 ? Mathf.Sin(a) * radius : 0)), new Vector3(radius * .5f, .12f, .18f), material);
            // For i = 0 the fragment sits at +X and is yawed -90, which turns its long X side to
            // run along Z, the tangent at that point. Each later index adds another 30 degrees.
            obj.transform.rotation = tilt == 0 ? Quaternion.Euler(0, -i * 30 - 90, 0) : Quaternion.Euler(0, 0, i * 30 + 90);
        }
    }

    /// <summary>
    /// Shape 0 keeps the plain rectangle. Shape 1 adds one diagonal wall at each of the four
    /// corners. Every other value adds a corner pier instead, because the else branch catches them
    /// all.
    /// </summary>
    private void ShapeRoom(StationPlan.Room room)
    {
        if (room.Shape == 0) return;
        for (int left = -1; left <= 1; left += 2)
            for (int back = -1; back <= 1; back += 2)
            {
                if (room.Shape == 1)
                {
                    // The cut is centred 1.5 in from both walls and is 3√2 ≈ 4.24 long, which is
                    // the diagonal of a 3 by 3 corner square. The left*back*45 yaw turns it to
                    // face that corner in all four mirrored cases.
                    var cut = Box("Clipped chamber corner", W(room.X + left * (room.Width / 2f - 1.5f), room.Height / 2f, room.Z + back * (room.Depth / 2f - 1.5f)), new Vector3(3 * Mathf.Sqrt(2), room.Height, .4f), dark, true);
                    cut.transform.rotation = Quaternion.Euler(0, left * back * 45, 0);
                }
                else Box("Cruciform chamber pier", W(room.X + left * (room.Width / 2f - 2.5f), room.Height / 2f, room.Z + back * (room.Depth / 2f - 2.5f)), new Vector3(5f, room.Height, 5f), dark, true);
            }
    }

    /// <summary>
    /// Decorations sit at every 3 units from 1 unit inside one end while below the far half-length.
    /// A length of 10 gives p = -4, -1 and 2. Horizontal means the passage runs along X, so offsets
    /// go to x and the width lies along z.
    /// </summary>
    private void DecoratePassage(float x, float z, float length, bool horizontal, StationPlan.Link link)
    {
        if (link.Style == 0) return;
        for (float p = -length / 2f + 1f; p < length / 2f; p += 3f)
        {
            float a = x + (horizontal ? p : 0), b = z + (horizontal ? 0 : p);
            // Style 1 places overhead ribs spanning the full width. Style 2 places floor strips
            // one unit narrower than the passage. Any other non-zero style places pairs of thin
            // dark panels 0.21 inside each side wall.
            if (link.Style == 1) Box("Passage rib", W(a, 4.25f, b), new Vector3(horizontal ? .22f : link.Width, .22f, horizontal ? link.Width : .22f), rust);
            else if (link.Style == 2) Box("Emergency strip", W(a, .03f, b), new Vector3(horizontal ? .15f : link.Width - 1, .025f, horizontal ? link.Width - 1 : .15f), red);
            else for (int side = -1; side <= 1; side += 2)
                Box("Blind observation window", W(a + (horizontal ? 0 : side * (link.Width / 2f - .21f)), 2f, b + (horizontal ? side * (link.Width / 2f - .21f) : 0)), new Vector3(horizontal ? 1.6f : .02f, 1.4f, horizontal ? .02f : 1.6f), dark);
        }
    }

    private void BuildSurrealRoom(StationPlan.Room r)
    {
        // The random stream is keyed by Seed plus 0x53430000 + Kind·31 + Variant. For example,
        // Kind 27 with Variant 2 adds 839.
        float x = r.X, z = r.Z, height = r.Height;
        var rng = StationPlan.CreateRandom(Seed, (uint)(0x53430000 + r.Kind * 31 + r.Variant));
        // Variant picks the accent colour in a repeating cycle of teal, amber and red, and copies
        // runs from 5 to 8 by Variant % 4.
        var accent = r.Variant % 3 == 0 ? teal : r.Variant % 3 == 1 ? amber : red;
        int copies = 5 + r.Variant % 4;
        switch (r.Kind)
        {
            case 20:
                for (int side = -1; side <= 1; side += 2)
                {
                    Box("Upside-down dining table", W(x + side * 5, height - 1.4f, z), new Vector3(4f, .2f, 3f), tile);
                    for (int leg = -1; leg <= 1; leg += 2) Box("Ceiling table leg", W(x + side * 5 + leg * 1.5f, height - .7f, z), new Vector3(.18f, 1.4f, 2f), rust);
                    Box("Inverted bed", W(x + side * 5, height - .9f, z + 5), new Vector3(3f, .5f, 4f), dark);
                    Frame("Window to upstairs", x + side * 5, height - 2f, z - 5, 3f, 3f, accent);
                }
                break;
            case 21: Sculpture("Black sun", PrimitiveType.Sphere, W(x, height - 3f, z), Vector3.one * 3f, dark); Ring(x, height - 3f, z, 3.5f, accent, 1); Ring(x, height - 3f, z, 4.5f, white, 0); break;
            case 22:
                Box("Suspended sea", W(x, height - .8f, z), new Vector3(r.Width - 2, .3f, r.Depth - 2), teal);
                for (int i = 0; i < copies; i++)
                {
                    var animal = Sculpture("Ceiling leviathan", PrimitiveType.Capsule, W(x - 7 + i * 2, height - 2, z + (i % 2 == 0 ? -4 : 4)), new Vector3(.65f, 2.2f, .65f), dark);
                    // The roll of 90 degrees is set before Animate, so the captured base pose is
                    // already horizontal and the spin happens around that pose.
                    animal.transform.rotation = Quaternion.Euler(0, 0, 90); Animate(animal, Vector3.up, 2f, .3f, i);
                }
                break;
            case 23:
                // Each of the two stairs climbs 0.42 and advances 1.15 per step. The seventh step,
                // at height 3.7 + 6·0.42 = 6.22, takes the accent colour.
                for (int side = -1; side <= 1; side += 2) for (int step = 0; step < 7; step++)
                    Box("Stair returning to yesterday", W(x + side * 5, 3.7f + step * .42f, z - 4 + step * 1.15f), new Vector3(3f, .25f, 1.1f), step == 6 ? accent : tile);
                Frame("Unreachable landing", x, 6f, z + 5, 4f, 3f, accent);
                break;
            case 24:
                // Eight frames recede from z+3 to z+7.9. Each one is 0.9 narrower and 0.5 shorter
                // than the one before, ending at 3.7 by 2.5, and the colours alternate rust and
                // accent.
                for (int course = 0; course < 8; course++) Frame("Listening throat", x, 4.5f, z + 3 + course * .7f, 10f - course * .9f, 6.0f - course * .5f, course % 2 == 0 ? rust : accent);
                Sculpture("Something listening", PrimitiveType.Sphere, W(x, 4.5f, z + 8.7f), new Vector3(.8f, 1.6f, .3f), red);
                break;
            case 25:
                for (int side = -1; side <= 1; side += 2) for (int i = 0; i < 3; i++)
                {
                    var trunk = Box("Scarlet trunk", W(x + side * (4 + i * 1.3f), 3f, z + side * 4), new Vector3(.45f, 6f, .45f), rust);
                    // Trunks are tilted by 12 degrees, mirrored per side, and fanned by 8 degrees
                    // for each trunk.
                    trunk.transform.rotation = Quaternion.Euler(side * 12, 0, i * 8);
                    Sculpture("Impossible canopy", PrimitiveType.Sphere, W(x + side * (4 + i * 1.3f), 6f, z + side * 4), new Vector3(2.5f, 1f, 2.5f), red);
                }
                break;
            case 26:
            {
                Ring(x, height - 3f, z, 3f, white, 1);
                var hand = Box("Clock without hours", W(x, height - 3f, z - .1f), new Vector3(.16f, 5f, .15f), red);
                Animate(hand, Vector3.forward, -6f, 0, r.Variant);
                for (int side = -1; side <= 1; side += 2) Box("Hanging pendulum", W(x + side * 6, 4f, z), new Vector3(.2f, 6f, .2f), rust);
                break;
            }
            case 27:
                Sculpture("Collapsed gravity", PrimitiveType.Sphere, W(x, 5f, z), Vector3.one * 2f, dark);
                for (int i = 0; i < copies + 5; i++)
                {
                    // Between 10 and 13 stones are spaced evenly around a circle of radius 5. The
                    // random draw only varies their height in steps of 0.5, and each stone spins
                    // at 5 + i so that no two turn together.
                    float angle = i * Mathf.PI * 2 / (copies + 5);
                    var stone = Box("Weightless masonry", W(x + Mathf.Cos(angle) * 5, 4.7f + rng.Next(3) * .5f, z + Mathf.Sin(angle) * 5), new Vector3(1f, .5f, 1.5f), tile);
                    Animate(stone, new Vector3(1, 1, 0), 5 + i, .35f, i);
                }
                break;
            case 28:
                for (int side = -1; side <= 1; side += 2) for (int depth = 0; depth < copies; depth++)
                {
                    float y = 1 + depth * .75f;
                    Box("Recursive desk", W(x + side * 5, y, z + side * 3.5f), new Vector3(3.5f - depth * .25f, .15f, 2f - depth * .12f), tile);
                    Box("Recursive monitor", W(x + side * 5, y + .4f, z + side * 3.5f), new Vector3(1f, .6f, .1f), accent);
                }
                break;
            case 29:
                for (int n = -2; n <= 2; n++)
                {
                    for (int side = -1; side <= 1; side += 2)
                    {
                        var bone = Sculpture("Ivory rib", PrimitiveType.Capsule, W(x + side * 5, 4f, z + n * 2), new Vector3(.6f, 2.5f, .6f), white);
                        bone.transform.rotation = Quaternion.Euler(0, 0, side * 28);
                    }
                    Box("Choir spine", W(x, 6.1f, z + n * 2), new Vector3(7f, .4f, .5f), white);
                }
                break;
            case 30:
                for (int side = -1; side <= 1; side += 2)
                {
                    Box("Lightless aquarium", W(x + side * 6, 3f, z + 4), new Vector3(4f, 5f, .5f), dark);
                    Frame("Aquarium frame", x + side * 6, 3f, z + 3.7f, 4f, 5f, teal);
                    for (int eye = 0; eye < 3; eye++) Sculpture("Eyes below the glass", PrimitiveType.Sphere, W(x + side * 6 - 1f + eye, 3f + eye * .3f, z + 3.6f), new Vector3(.2f, .3f, .15f), white);
                }
                break;
            case 31:
                for (int i = 0; i < copies + 4; i++)
                {
                    // Integer division i / 2 pairs the receivers. For example, i = 0 and 1 share
                    // z-5 on opposite walls, and i = 2 and 3 share z-3.
                    float sideX = x + (i % 2 == 0 ? -5 : 5), along = z - 5 + i / 2 * 2;
                    Box("Telephone wire", W(sideX, height / 2 + 1.5f, along), new Vector3(.035f, height - 3, .035f), dark);
                    var phone = Box("Unanswered receiver", W(sideX, 3f, along), new Vector3(.85f, .14f, .18f), dark);
                    for (int earpiece = -1; earpiece <= 1; earpiece += 2)
                    {
                        var cup = Sculpture("Receiver earpiece", PrimitiveType.Cylinder, W(sideX + earpiece * .4f, 2.9f, along), new Vector3(.3f, .15f, .3f), enamel);
                        // Earpieces, grilles and slots are parented to the receiver with world
                        // position kept. Because Animate moves only the receiver's transform, they
                        // move with it, while the wire stays still.
                        cup.transform.SetParent(phone.transform, true);
                        var grille = Box("Receiver grille", W(sideX + earpiece * .4f, 2.82f, along - .15f), new Vector3(.2f, .16f, .025f), brass);
                        grille.transform.SetParent(phone.transform, true);
                        for (int slot = 0; slot < 3; slot++)
                        {
                            var slat = Box("Receiver grille slot", W(sideX + earpiece * .4f - .055f + slot * .055f, 2.82f, along - .168f), new Vector3(.018f, .1f, .01f), dark);
                            slat.transform.SetParent(phone.transform, true);
                        }
                    }
                    Animate(phone, Vector3.up, 5f, .08f, i);
                }
                break;
            case 32:
                for (int side = -1; side <= 1; side += 2) for (int i = 0; i < 3; i++)
                {
                    Frame("Absent portrait", x + side * 5, 2.5f, z - 5 + i * 4, 3f, 4f, rust);
                    var face = Sculpture("Unfinished face", PrimitiveType.Sphere, W(x + side * 5, 2.5f, z - 5 + i * 4), new Vector3(.7f, 1.2f, .3f), white);
                    Animate(face, Vector3.up, 3f, 0, i);
                }
                break;
            case 33:
                // Only cells where dx+dz is even are placed from the 9 by 9 grid, which gives a
                // checkerboard of 41 dark tiles.
                for (int dx = -4; dx <= 4; dx++) for (int dz = -4; dz <= 4; dz++) if ((dx + dz) % 2 == 0) Box("Drowned dance tile", W(x + dx * 2, .018f, z + dz * 2), new Vector3(1.95f, .02f, 1.95f), dark);
                var ball = Sculpture("Last disco", PrimitiveType.Sphere, W(x, height - 2, z), Vector3.one * 2f, white); Animate(ball, Vector3.up, 12f, 0, r.Variant); Ring(x, height - 2f, z, 3f, teal, 0);
                break;
            case 34:
                for (int i = 0; i < copies + 8; i++)
                {
                    float sx = x + rng.Next(-8, 9), sz = z + rng.Next(-8, 9), sy = 4.7f + (float)rng.NextDouble() * (height - 6f);
                    var star = Sculpture("Sleeping star", PrimitiveType.Sphere, W(sx, sy, sz), Vector3.one * (.2f + (float)rng.NextDouble() * .6f), i % 3 == 0 ? white : accent);
                    // Speed 0 means the stars only bob and never turn.
                    Animate(star, Vector3.up, 0, .2f, i);
                }
                break;
            // Eight beams stand at 45 degree steps on a circle of radius 5, each yawed to its own
            // angle and leaning 30 degrees.
            case 35: Sculpture("False daylight", PrimitiveType.Sphere, W(x, height - 2, z), Vector3.one * 3f, amber); for (int i = 0; i < 8; i++) { float angle = i * Mathf.PI / 4; var beam = Box("Solid sunbeam", W(x + Mathf.Cos(angle) * 5, 4.7f, z + Mathf.Sin(angle) * 5), new Vector3(.08f, 3f, .08f), white); beam.transform.rotation = Quaternion.Euler(0, i * 45, 30); } break;
            case 36:
                for (int i = 0; i < 20 + r.Variant; i++)
                {
                    float t = i * .9f;
                    // Sheets advance 0.9 radians around a circle of radius 6. Because % binds
                    // before *, the height cycles through five levels from 4.2 to 6.2.
                    var paperObject = Box("Released complaint", W(x + Mathf.Cos(t) * 6, 4.2f + i % 5 * .5f, z + Mathf.Sin(t) * 6), new Vector3(.7f, .02f, 1f), paper);
                    for (int line = 0; line < 5; line++)
                    {
                        var text = Box("Complaint text", paperObject.transform.position + new Vector3(0, .016f, -.33f + line * .13f), new Vector3(line == 0 ? .44f : .5f, .007f, line == 0 ? .05f : .018f), dark);
                        text.transform.SetParent(paperObject.transform, true);
                    }
                    Animate(paperObject, new Vector3(1, 0, 1), 9 + i, .3f, i);
                }
                break;
            case 37:
                for (int side = -1; side <= 1; side += 2) { Bench(x + side * 5, z - 3, 0); Bench(x + side * 5, z + 3, 0); }
                Frame("Judgement", x, 5, z + 7, 8, 5, rust); Sculpture("The judge", PrimitiveType.Sphere, W(x, 5, z + 7), new Vector3(2.5f, 4, 1), white); Box("Verdict slot", W(x, 4.3f, z + 6.45f), new Vector3(1.8f, .18f, .1f), dark);
                break;
            case 38:
                for (int side = -1; side <= 1; side += 2) for (int i = 0; i < 3; i++)
                {
                    float y = 2 + i * 1.7f;
                    Frame("Discarded elevator", x + side * 5, y, z - 4 + i * 4, 3, 3.5f, rust);
                    Box("Floor indicator", W(x + side * 5, y + 1.4f, z - 4 + i * 4 - .1f), new Vector3(.7f, .25f, .1f), red);
                }
                break;
            case 39:
                for (int side = -1; side <= 1; side += 2) for (int i = 0; i < copies; i++)
                {
                    float tall = 3 + rng.Next(4), along = z - 5 + i * 1.4f;
                    // Unity's cylinder primitive is 2 units tall, so a Y scale of tall/2 gives
                    // height tall. Centring it at tall/2 stands it on the floor; for tall = 5 that
                    // means scale 2.5 and centre 2.5.
                    Sculpture("Organ server pipe", PrimitiveType.Cylinder, W(x + side * 6, tall / 2, along), new Vector3(.6f, tall / 2, .6f), rust);
                    float fascia = x + side * 5.65f;
                    Box("Data aperture", W(fascia, 2, along), new Vector3(.06f, .6f, .4f), accent);
                    Rod(W(x + side * 6, .12f, along), W(x + side * 6, .3f, along), .86f, brass);
                    Rod(W(x + side * 6, tall - .24f, along), W(x + side * 6, tall - .1f, along), .76f, brass);
                    // Of the four indicator lights per pipe, the one whose index equals Variant %
                    // 4 is red and the rest are dark.
                    for (int light = 0; light < 4; light++) DBox(W(x + side * 5.66f, .65f + light * .24f, along), new Vector3(.06f, .065f, .22f), light == (r.Variant % 4) ? red : dark);
                }
                break;
            case 40:
                Sculpture("Unlisted moon", PrimitiveType.Sphere, W(x, height - 2.5f, z), Vector3.one * 3.5f, tile);
                for (int side = -1; side <= 1; side += 2) for (int n = -1; n <= 1; n++) Sculpture("Moon stone", PrimitiveType.Sphere, W(x + side * 5, .4f, z + n * 3), new Vector3(1.6f, .8f, 1.6f), dark);
                Ring(x, .04f, z, 8f, white, 0);
                break;
            case 41:
            {
                Ring(x, 5f, z, 3f, accent, 1); Ring(x, 5f, z, 4f, white, 0);
                var relic = Box("Unprovable relic", W(x, 5f, z), Vector3.one * 1.6f, dark); Animate(relic, Vector3.one, 14f, .2f, r.Variant);
                break;
            }
            case 42:
                // Blocks where n equals side, which is two of the four, are rust and labelled "A",
                // and the others are tile and labelled "0". The label sits 1.21 in front of the
                // block, just past its 1.2 half size.
                for (int side = -1; side <= 1; side += 2)
                for (int n = -1; n <= 1; n += 2) { var block = Box("Giant alphabet block", W(x + side * 5, 1.3f, z + n * 3.5f), Vector3.one * 2.4f, n == side ? rust : tile, true); Label(n == side ? "A" : "0", block.transform.position + new Vector3(0, 0, -1.21f), 0, 12, Color.black); }
                Sculpture("Abandoned marble", PrimitiveType.Sphere, W(x, 5f, z), Vector3.one * 2f, teal);
                break;
            case 43:
                for (int i = 0; i < 9; i++) Frame("The next door", x, 4.5f, z + 1 + i * .8f, 8f - i * .65f, 6 - i * .45f, i % 2 == 0 ? tile : accent);
                Box("The final handle", W(x + .5f, 4.4f, z + 7.5f), new Vector3(.15f, .6f, .2f), red);
                break;
            default:
                // Any kind not matched above goes to BuildIdentityRoom when it is 56 or more, and
                // to BuildExpansionRoom otherwise, with the same rng and accent.
                if (r.Kind >= 56) BuildIdentityRoom(r, rng, accent); else BuildExpansionRoom(r, rng, accent);
                break;
        }
    }

    private void PlaceAuthoredDetail(string name, Vector3 point, Quaternion rotation)
    {
        // Mesh index m is drawn with material m from this fixed order, and null mesh entries are
        // skipped.
        var materials = new[] { enamel, rust, dark, brass, paper };
        var meshes = LoadProp(name);
        for (int m = 0; m < meshes.Length; m++) if (meshes[m] != null) AddDetail(meshes[m], point, Vector3.one, rotation, materials[m]);
    }

    private void TransitDetails(StationPlan.Room room, int index)
    {
        // wallX lies 0.55 inside the +X wall and frontZ 3 units back from the front wall. The
        // clock is yawed -90 to face into the room, with its label just below it.
        float wallX = room.X + room.Width * .5f - .55f, frontZ = room.Z + room.Depth * .5f - 3f;
        PlaceAuthoredDetail("clock", W(wallX, 3.25f, frontZ), Quaternion.Euler(0, -90, 0));
        PlaceAuthoredDetail("radiator", W(room.X - 8, 0, room.Z - room.Depth * .5f + .65f), Quaternion.identity);
        // Only rooms with an even index get the bin.
        if (index % 2 == 0) PlaceAuthoredDetail("bin", W(room.X - room.Width * .5f + 1.05f, 0, room.Z + room.Depth * .5f - 6.4f), Quaternion.identity);
        Label("COMPANY TRANSIT / TIME WITHHELD", W(wallX - .3f, 2.58f, frontZ), -90, .8f, Color.white);

        var noticeCenter = W(room.X + room.Width * .5f - .43f, 2.5f, room.Z - 6.5f);
        // A yaw of 90 turns Vector3.back into -X, which points into the room from the +X wall.
        // Each layered offset below therefore steps toward the viewer.
        var noticeRotation = Quaternion.Euler(0, 90, 0);
        DBox(noticeCenter, new Vector3(1.65f, 1.25f, .16f), rust, -90);
        DBox(noticeCenter + noticeRotation * Vector3.back * .11f, new Vector3(1.5f, 1.1f, .03f), dark, -90);
        for (int page = 0; page < 3; page++)
        {
            // Three sheets are spaced 0.48 apart, with the middle one raised 0.04 and the outer
            // two lowered 0.08. Each sheet has five text lines that narrow by 0.018 and a brass
            // pin near its top.
            var sheet = noticeCenter + noticeRotation * new Vector3(-.48f + page * .48f, page == 1 ? .04f : -.08f, -.14f);
            DBox(sheet, new Vector3(.37f, .7f, .025f), paper, -90);
            for (int line = 0; line < 5; line++) DBox(sheet + noticeRotation * new Vector3(0, .2f - line * .085f, -.02f), new Vector3(.27f - line * .018f, .013f, .008f), dark, -90);
            DBox(sheet + Vector3.up * .33f + noticeRotation * Vector3.back * .025f, Vector3.one * .04f, brass);
        }
        for (int side = -1; side <= 1; side += 2)
        {
            // Both side walls get three thin rust uprights with brass tops, 0.42 in from the wall
            // and stepping 0.27 back from near the front.
            float extinguisherX = room.X + side * (room.Width * .5f - .42f);
            for (int cabinet = 0; cabinet < 3; cabinet++)
            {
                var cabinetCenter = W(extinguisherX, .8f, room.Z + room.Depth * .5f - 1.2f - cabinet * .27f);
                DBox(cabinetCenter, new Vector3(.11f, 1.6f, .08f), rust);
                DBox(cabinetCenter + Vector3.up * .78f, new Vector3(.13f, .04f, .1f), brass);
            }
        }
    }
}
