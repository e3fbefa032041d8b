/*
 * Dresses the rooms of a StationPlan with decorative geometry, and loads the bundled images that
 * some of its materials use. DetailWallBay, DetailFurniture, DressRoom and BuildExpansionRoom each
 * take one room and place pieces around its centre (X, Z), using its Width, Depth and Height to
 * size them. Room.Kind picks which layout a room gets, and Room.Variant picks which item is
 * highlighted, skipped or rotated. All of these methods draw on the material fields shared across
 * the class, and BuildExpansionRoom also consumes draws from the caller's Random. The image
 * loaders add every texture they create to detailTextures, and BuildGalleryMaterials needs tile
 * and floorTile to exist before it runs.
 */
using System;
using System.IO;
using UnityEngine;

namespace PlatformZero;

public sealed partial class Station : MonoBehaviour
{
    /// <summary>
    /// Builds one wall-mounted bay on the room's far-Z wall: a framed panel with a title label,
    /// plus one of six detail layouts chosen from the room's Kind.
    /// </summary>
    void DetailWallBay(StationPlan.Room r, int index)
    {
        // The bay sits 5 units along +X from the room centre and 0.45 in from the wall at Z +
        // Depth/2; every later piece is placed relative to cx and z.
        var cx = r.X + 5f;
        var z = r.Z + r.Depth / 2 - 0.45f;
        // Maps Kind to a layout number from 0 to 4. Any kind not listed falls through to 5, the
        // staff notice. For example, Kind 20 gives 2 and Kind 9 gives 5.
        var schema = r.Kind is 0 or 2 or 4 or 8 or 14 or 16 or 36 or 46 ? 0 :
                     r.Kind is 1 or 6 or 10 or 15 or 18 or 24 or 27 or 39 or 47 or 51 or 52 or 54 ? 1 :
                     r.Kind is 3 or 5 or 7 or 11 or 17 or 20 or 28 or 31 or 37 or 44 or 50 ? 2 :
                     r.Kind is 13 or 22 or 25 or 30 or 34 or 45 ? 3 :
                     r.Kind is 12 or 19 or 21 or 26 or 35 or 40 or 49 ? 4 : 5;

        // The dark backing, the enamel face and the two brass edge strips are common to every
        // schema. Each layer is pushed a little further toward lower z so that it stands proud of
        // the one behind it.
        DBox(W(cx, 2.45f, z), new(3.8f, 2.5f, .17f), dark);
        DBox(W(cx, 2.45f, z - .11f), new(3.6f, 2.3f, .1f), enamel);
        for (int side = -1; side <= 1; side += 2)
            DBox(W(cx + side * 1.86f, 2.45f, z - .2f), new(.07f, 2.5f, .05f), brass);
        // The Names lookup must have an entry for every Kind that reaches here. The second line of
        // the label names only schemas 0 and 1; schemas 2 to 5 all share the third text.
        var label = Label("P0 / " + StationPlan.Names[r.Kind] + "\n" +
            (schema == 1 ? "AUXILIARY SERVICES" : schema == 0 ? "UNCLAIMED INVENTORY" : "PASSENGER INFORMATION"),
            W(cx, 3.95f, z - .13f), 0f, 1.45f, new Color(.87f, .77f, .53f));
        // The text box is widened so that the two-line title fits across the 3.8-wide panel.
        label.rectTransform.sizeDelta = new(4.5f, 1f);

        if (schema == 0) // Found objects
        {
            // A 3-by-5 grid of compartments. Columns run from cx-1.4 to cx+1.4 in steps of 0.7,
            // and rows sit at heights 1.6, 2.24 and 2.88. Each compartment gets a paper tag above
            // it and a brass pull below.
            for (int row = 0; row < 3; row++)
            for (int col = 0; col < 5; col++)
            {
                var ox = cx - 1.4f + col * .7f;
                var oy = 1.6f + row * .64f;
                DBox(W(ox, oy, z - .23f), new(.62f, .54f, .1f), rust);
                DBox(W(ox, oy + .08f, z - .3f), new(.29f, .13f, .025f), paper);
                DBox(W(ox, oy - .11f, z - .34f), new(.23f, .055f, .1f), brass);
            }
            Label("CONTENTS RETAINED AFTER DEATH", W(cx, 1.04f, z - .22f), 0f, .95f, Color.white);
        }
        else if (schema == 1) // Maintenance
        {
            // Three dials sit one unit apart, at cx-1, cx and cx+1.
            for (int dial = -1; dial <= 1; dial++)
                Dial(cx + dial, 2.95f, z - .3f, .27f);
            for (int slider = 0; slider < 6; slider++)
            {
                var sx = cx - 1.4f + slider * .55f;
                DBox(W(sx, 2.0f, z - .25f), new(.3f, .62f, .14f), dark);
                Rod(W(sx, 1.85f, z - .38f), W(sx, 2.17f, z - .43f), .075f, brass);
                // Exactly one of the six slider caps is red: the one whose index equals Variant %
                // 6. For example, Variant 8 reddens slider 2, which sits at cx-0.3.
                DBox(W(sx, 2.48f, z - .3f), new(.14f, .09f, .03f), slider == r.Variant % 6 ? red : teal);
            }
            Rod(W(cx + 1.55f, 1.3f, z - .25f), W(cx + 1.55f, .3f, z - .25f), .16f, rust);
            Label("PRESSURE / SIGNAL / LOAD\nDISCONNECT BEFORE SERVICING", W(cx, 1.05f, z - .22f), 0f, .95f, Color.white);
        }
        else if (schema == 2) // Departure board
        {
            DBox(W(cx - .65f, 2.55f, z - .21f), new(1.7f, 1.65f, .04f), paper);
            for (int line = 0; line < 9; line++)
                DBox(W(cx - .75f + line % 3 * .08f, 3.15f - line * .15f, z - .24f), new(line % 3 == 0 ? 1.2f : .9f, .025f, .008f), dark);
            DBox(W(cx + 1.05f, 2.85f, z - .28f), new(.78f, .8f, .15f), dark);
            DBox(W(cx + 1.05f, 2.93f, z - .37f), new(.56f, .41f, .025f), teal);
            for (int light = 0; light < 3; light++)
                DBox(W(cx + .86f + light * .19f, 2.56f, z - .38f), new(.085f, .05f, .025f), brass);
            Label("DEPARTURES\n00:00  HOME\n00:00  HOME\n00:00  HOME", W(cx + .9f, 1.8f, z - .24f), 0f, .95f, Color.white);
        }
        else if (schema == 3) // Experimental exhibit
        {
            // Three containment cases, one unit apart. Each has a brass centre rod and three
            // enamel strands.
            for (int containment = -1; containment <= 1; containment++)
            {
                var ex = cx + containment;
                DBox(W(ex, 2.5f, z - .24f), new(.8f, 1.65f, .1f), dark);
                Rod(W(ex, 1.87f, z - .34f), W(ex, 3.1f, z - .34f), .075f, brass);
                // The strands alternate direction. Strands 0 and 2 run up to +0.28 and strand 1
                // runs to -0.28, giving a zigzag.
                for (int strand = 0; strand < 3; strand++)
                    Rod(W(ex, 2.05f + strand * .25f, z - .35f), W(ex + (strand % 2 == 0 ? .28f : -.28f), 2.35f + strand * .25f, z - .35f), .045f, enamel);
                DBox(W(ex, 1.46f, z - .3f), new(.7f, .17f, .02f), paper);
            }
            Label("SPECIMENS MUST NOT BE FED", W(cx, 1.02f, z - .21f), 0f, 1f, Color.white);
        }
        else if (schema == 4) // Temporal display
        {
            for (int clock = -1; clock <= 1; clock++)
                Dial(cx + clock, 2.6f, z - .3f, .42f);
            Label("LOCAL TIME     LOST TIME     YOUR TIME\n00:00             19:77             --:--",
                W(cx, 1.65f, z - .24f), 0f, 1f, Color.white);
            // Four brass ticks sit under the clocks at cx-1.3, -0.45, +0.4 and +1.25.
            for (int tick = 0; tick < 4; tick++)
                DBox(W(cx - 1.3f + tick * .85f, 1.23f, z - .29f), new(.45f, .08f, .07f), brass);
        }
        else // Staff notice
        {
            DBox(W(cx, 2.45f, z - .2f), new(3.12f, 1.88f, .04f), paper);
            // The notice text comes from RoomNotice for this Kind. The order number is the room's
            // index added to 197700, so index 3 prints "ORDER 197703".
            Label("COMPANY TRANSIT AUTHORITY\n\n" + RoomNotice(r.Kind) +
                "\n\nORDER " + (197700 + index) + " / STILL IN FORCE",
                W(cx, 2.5f, z - .25f), 0f, 1.04f, new Color(.14f, .18f, .16f));
            // One tack goes at each corner of the paper sheet: x at ±1.43, height at 2.45±0.82.
            for (int tack = -1; tack <= 1; tack += 2)
            for (int corner = -1; corner <= 1; corner += 2)
                DBox(W(cx + tack * 1.43f, 2.45f + corner * .82f, z - .26f), new(.055f, .055f, .022f), brass);
        }
    }

    /// <summary>
    /// Places up to four furniture groups in the room's quadrants for kinds below 20. Kinds without
    /// a case in the switch place nothing.
    /// </summary>
    void DetailFurniture(StationPlan.Room r)
    {
        // Kinds 20 and above get their furniture from other methods, such as BuildExpansionRoom.
        if (r.Kind >= 20) return;
        for (int n = 0; n < 4; n++)
        {
            // One quadrant is left empty, chosen by Variant % 4, so rooms of the same kind differ.
            // Kind 19 keeps all four. For example, Variant 5 leaves out slot 1.
            if (n == r.Variant % 4 && r.Kind != 19) continue;
            // Slots map to corners as follows: n=0 is (-5,-3.5), n=1 is (+5,-3.5), n=2 is
            // (-5,+3.5) and n=3 is (+5,+3.5), all relative to the room centre.
            var x = r.X + (n % 2 == 0 ? -5f : 5f);
            var z = r.Z + (n < 2 ? -3.5f : 3.5f);
            switch (r.Kind)
            {
                // Each of the three locker doors, at x-1, x and x+1, gets a handle, four vent
                // slits, a name card and two hooks.
                case 0: case 2: case 4: case 8: case 16:
                    for (int s = -1; s <= 1; s++) // locker bank with separate doors
                    {
                        DBox(W(x + s, 1.25f, z - .72f), new(.73f, 2.36f, .06f), enamel);
                        DBox(W(x + s + .24f, 1.14f, z - .81f), new(.06f, .28f, .1f), brass); // handle
                        // The vent slits stack upward from a height of 2.11 in steps of 0.075,
                        // ending at 2.335, near the top of the 2.36-tall door.
                        for (int vent = 0; vent < 4; vent++)
                            DBox(W(x + s, 2.11f + vent * .075f, z - .76f), new(.46f, .028f, .015f), dark);
                        DBox(W(x + s, 1.82f, z - .76f), new(.37f, .2f, .02f), paper); // name card
                        for (int hook = 0; hook < 2; hook++)
                            DBox(W(x + s - .34f, .55f + hook * 1.3f, z - .78f), new(.065f, .2f, .055f), rust);
                    }
                    break;
                case 6: case 10: case 18: // machine bank
                    // A low base spans the whole bank. The three machines stand on it one unit
                    // apart, each with a dial above a louvred front.
                    DBox(W(x, .12f, z), new(3.3f, .23f, 2.25f), dark);
                    for (int machine = -1; machine <= 1; machine++)
                    {
                        Dial(x + machine, 1.7f, z - 1.08f, .21f);
                        DBox(W(x + machine, .6f, z - 1.02f), new(.77f, .66f, .07f), enamel);
                        for (int louver = 0; louver < 5; louver++)
                            DBox(W(x + machine - .27f + louver * .13f, .6f, z - 1.07f), new(.035f, .51f, .04f), dark);
                    }
                    // The overhead duct runs from x-1 to x+1 at a height of 2.45, then turns up to
                    // 3.1, where a wider brass collar caps it.
                    Rod(W(x - 1, 2.45f, z), W(x + 1, 2.45f, z), .38f, enamel);
                    Rod(W(x + 1, 2.45f, z), W(x + 1, 3.1f, z), .38f, enamel);
                    Rod(W(x + 1, 3.1f, z - .1f), W(x + 1, 3.1f, z + .1f), .65f, brass);
                    DBox(W(x, 2.1f, z - 1.07f), new(1.7f, .16f, .035f), hazard);
                    break;
                case 17: case 14: // bell chimes and number cards
                    // Ten rungs, spaced 0.35 apart from x - 1.6.
                    for (int rung = 0; rung < 10; rung++)
                        Rod(W(x - 1.6f + rung * .35f, .99f, z - .94f), W(x - 1.6f + rung * .35f, .99f, z + .94f), .09f, rust);
                    // Three brass hangers hang above the rungs, one unit apart. Each carries a
                    // paper card in front and a short dark bar.
                    for (int hanger = -1; hanger <= 1; hanger++)
                    {
                        DBox(W(x + hanger, 1.47f, z), new(.85f, .045f, .12f), brass);
                        DBox(W(x + hanger, 1.2f, z - .51f), new(.32f, .14f, .02f), paper);
                        Rod(W(x + hanger - .16f, 1.52f, z), W(x + hanger + .16f, 1.52f, z), .045f, dark);
                    }
                    break;
                // Kind 3 also gets an extra round item below.
                case 3: case 1: case 12: case 15: case 19: // map/timetable tables
                    // The two table legs sit at x±1.65. The paper sheet and its four text lines
                    // lie on the tabletop at the left end.
                    for (int leg = -1; leg <= 1; leg += 2)
                        DBox(W(x + leg * 1.65f, .88f, z), new(.1f, .17f, 2f), brass);
                    DBox(W(x - 1.05f, 1.115f, z - .6f), new(.5f, .025f, .6f), paper, 12);
                    for (int line = 0; line < 4; line++)
                        DBox(W(x - 1.05f, 1.13f, z - .8f + line * .09f), new(.3f, .005f, .013f), dark);
                    if (r.Kind == 3)
                    {
                        Rod(W(x + .8f, 1.11f, z), W(x + .8f, 1.14f, z), .55f, paper);
                        Rod(W(x + .8f, 1.15f, z + .5f), W(x + .8f, 1.38f, z + .5f), .2f, enamel);
                    }
                    break;
                case 7: // blueprint frame
                    // Two brass uprights at x±1.4 rise to a height of 1.35, and each has a rail
                    // running along z from z-0.6 to z+0.6.
                    for (int side = -1; side <= 1; side += 2)
                    {
                        Rod(W(x + side * 1.4f, .15f, z - .6f), W(x + side * 1.4f, 1.35f, z - .6f), .085f, brass);
                        Rod(W(x + side * 1.4f, 1.35f, z - .6f), W(x + side * 1.4f, 1.35f, z + .6f), .085f, brass);
                    }
                    DBox(W(x - .9f, .9f, z), new(.55f, .14f, 1.15f), paper);
                    break;
            }
        }
    }

    /// <summary>
    /// Adds details common to all rooms: floor seams along the walls, ceiling pipes and a grille, a
    /// numbered wall marking, and three angled floor repairs.
    /// </summary>
    void DressRoom(StationPlan.Room r, int index)
    {
        for (int side = -1; side <= 1; side += 2)
        {
            // Long perimeter expansion seams: small real cracks without hard steps.
            Box("Perimeter expansion joint", W(r.X + side * (r.Width / 2f - .5f), .018f, r.Z), new(.08f, .02f, r.Depth - 1f), dark, false);
            Box("Perimeter expansion joint", W(r.X, .018f, r.Z + side * (r.Depth / 2f - .5f)), new(r.Width - 1f, .02f, .08f), dark, false);
            // Exposed maintenance pipework on a mounting frame.
            var pipeX = r.X + side * 3.2f;
            // The two pipes run along z at X±3.2, hanging 0.45 below the ceiling, so their height
            // tracks the room's Height.
            Box("Ceiling service pipe", W(pipeX, r.Height - .45f, r.Z), new(.16f, .16f, r.Depth - 1f), rust, false);
            // Three collars per pipe sit at Z-5, Z and Z+5, so rooms shallower than about 10 place
            // the outer collars past the pipe's ends.
            for (int clip = -1; clip <= 1; clip++)
                Box("Pipe mounting collar", W(pipeX, r.Height - .45f, r.Z + clip * 5), new(.32f, .32f, .15f), dark, false);
        }
        // Ceiling maintenance grille.
        Box("Ceiling access grille", W(r.X + 4, r.Height - .06f, r.Z - 4), new(2f, .08f, 1.5f), dark, false);
        // Five slats spaced 0.34 apart span X+4-0.68 to X+4+0.68, hanging just under the grille.
        for (int slat = -2; slat <= 2; slat++)
            Box("Grille slat", W(r.X + 4 + slat * .34f, r.Height - .11f, r.Z - 4), new(.06f, .04f, 1.35f), tile, false);
        // Narrow wall marking and floor repair seams.
        var room = Label("P0 / " + (index + 1).ToString("00") + " / SERVICE 1977",
            W(r.X - 5, 2.5f, r.Z + r.Depth / 2f - .31f), 0f, 1.05f, new Color(.55f, .7f, .65f));
        // The marking numbers rooms from one with at least two digits: index 0 prints "01" and
        // index 12 prints "13".
        room.rectTransform.sizeDelta = new(5, .4f);
        for (int repair = 0; repair < 3; repair++)
        {
            // Repairs sit at X-3, X and X+3, and their lengths grow 0.7, 0.95 and 1.2. Variant
            // shifts all three toward -Z by 0.12 per step.
            var seam = Box("Floor repair seam", W(r.X + (repair - 1) * 3, .025f, r.Z - 1 - r.Variant * .12f), new(.025f, .015f, .7f + repair * .25f), dark, false);
            // The rotation replaces any earlier orientation and turns the seam about the vertical
            // axis. For example, Variant 2 with repair 1 gives 15+26+21 = 62 degrees.
            seam.transform.rotation = Quaternion.Euler(0, 15 + r.Variant * 13 + repair * 21, 0);
        }
    }

    /// <summary>
    /// Builds a display plinth at (x, z) with an accent strip and an inscription on its -Z face.
    /// The expansion rooms below use it.
    /// </summary>
    void Pedestal(float x, float z, string inscription, Material accent)
    {
        Box("Display plinth", W(x, .45f, z), new(2f, .9f, 1.6f), dark, true);
        // The plinth is 0.9 tall and 1.6 deep, so its front face is at z-0.8. The inset at z-0.81
        // and the label at z-0.83 sit just in front of it, keeping them visible.
        Box("Plinth inset", W(x, .8f, z - .81f), new(1.7f, .12f, .025f), accent, false);
        Label(inscription, W(x, .45f, z - .83f), 0f, 1.2f, Color.white);
    }

    /// <summary>
    /// Builds the set pieces for kinds 44 to 55, and other kinds add nothing. glow is the highlight
    /// material the caller supplies, and random is advanced only by Kind 47.
    /// </summary>
    void BuildExpansionRoom(StationPlan.Room r, System.Random random, Material glow)
    {
        // Most cases use the same four spots, (x±5, z±3.5), looping side and line over -1 and +1.
        var x = r.X; var z = r.Z; var h = r.Height;
        switch (r.Kind)
        {
            case 44: // hall of unauthorized reflections
                for (int side = -1; side <= 1; side += 2)
                for (int line = -1; line <= 1; line += 2)
                {
                    var rx = x + side * 5; var rz = z + line * 3.5f;
                    Frame("Customs mirror", rx, 3, rz, 3, 4.5f, glow);
                    Box("False reflective surface", W(rx, 3, rz + .08f), new(2.8f, 4.3f, .08f), dark, false);
                    Sculpture("Unregistered reflection", PrimitiveType.Capsule, W(rx, 2.8f, rz - .08f), new(.55f, 1.1f, .15f), white);
                    // side == line holds for the (-1,-1) and (+1,+1) corners, so two mirrors read
                    // DENIED and the two diagonal ones read PENDING.
                    Label("REFLECTION " + (side == line ? "DENIED" : "PENDING"), W(rx, 5.4f, rz), 0f, 1.4f, Color.white);
                }
                break;
            case 45: // greenhouse of invented plants
                for (int side = -1; side <= 1; side += 2)
                for (int line = -1; line <= 1; line += 2)
                {
                    var rx = x + side * 5; var rz = z + line * 3.5f;
                    Pedestal(rx, rz, "GLASS ROOT / DO NOT WATER", teal);
                    for (int stem = 0; stem < 4; stem++)
                    {
                        // The four stems sit at offsets of -0.525, -0.175, +0.175 and +0.525. Each
                        // rises 0.25 above the last and is tilted about z by (stem-1.5)*13, giving
                        // -19.5 up to +19.5 degrees.
                        var s = Sculpture("Crystalline stem", PrimitiveType.Cylinder, W(rx + (stem - 1.5f) * .35f, 2.1f + stem * .25f, rz), new(.12f, 1.2f, .12f), teal);
                        s.transform.rotation = Quaternion.Euler(0, 0, (stem - 1.5f) * 13);
                        // The blossoms fan out wider than their stems (0.5 spacing) and climb 0.4
                        // per stem, starting at a height of 3.2.
                        Sculpture("Glass blossom", PrimitiveType.Sphere, W(rx + (stem - 1.5f) * .5f, 3.2f + stem * .4f, rz), new(.55f, .55f, .55f), white);
                    }
                }
                break;
            case 46: // archive of unwritten futures
                for (int side = -1; side <= 1; side += 2)
                {
                    for (int level = 0; level < 5; level++)
                    {
                        // Five shelves on each side sit at heights 1 to 5. Their files sit 0.4
                        // higher, and the file at index Variant % 4 glows.
                        Box("Archive shelf", W(x + side * 5, 1 + level, z + 3.5f), new(3.5f, .12f, 1.8f), rust, false);
                        for (int file = 0; file < 4; file++)
                            Box("Future file", W(x + side * 5 - 1.2f + file * .8f, 1.4f + level, z + 3.5f), new(.5f, .7f, 1.1f), file == r.Variant % 4 ? glow : tile, false);
                    }
                    var page = Box("Unwritten record", W(x + side * 4.5f, 4, z - 3.5f), new(1.2f, .03f, 1.6f), white, false);
                    // The last argument is side, so the two floating pages get different values
                    // (-1 and +1).
                    Animate(page, Vector3.up, 4f, .2f, side);
                    Label("FILED TOMORROW", W(x + side * 5, 6.2f, z + 3.5f), 0f, 2f, Color.white);
                }
                break;
            case 47: // rain museum
                Ring(x, h - 2f, z, 5f, rust);
                Box("Rain collector", W(x, h - 1.5f, z), new(9f, .4f, 6f), dark, false);
                for (int drop = 0; drop < 20; drop++)
                {
                    // Next's upper bound is exclusive, so drops land within x±6 and z±5, and
                    // Next(3) picks a height of 4.2, 4.8 or 5.4. The twenty drops use sixty draws
                    // from the shared Random, which shifts what later users of it get.
                    var rx = x + random.Next(-6, 7); var rz = z + random.Next(-5, 6);
                    var frozen = Box("Arrested rainfall", W(rx, 4.2f + random.Next(3) * .6f, rz), new(.035f, .7f, .035f), teal, false);
                    Animate(frozen, Vector3.up, 0, .25f, drop);
                }
                for (int side = -1; side <= 1; side += 2)
                {
                    Pedestal(x + side * 5, z - 3.5f, "RAIN PRESSURE 000", glow);
                    Sculpture("Pressure dial", PrimitiveType.Sphere, W(x + side * 5, 1.5f, z - 3.5f), new(.8f, .8f, .2f), glow);
                }
                break;
            case 48: // auditorium without existing seats
                for (int side = -1; side <= 1; side += 2)
                {
                    // Two benches stand on each side. Four curtains per side fall at x±4.5, 5.1,
                    // 5.7 and 6.3 along the back wall at z+7.
                    Bench(x + side * 5, z - 3.5f, 0); Bench(x + side * 5, z + 3.5f, 0);
                    for (int curtain = 0; curtain < 4; curtain++)
                        Box("Gathered curtain", W(x + side * (4.5f + curtain * .6f), 4, z + 7), new(.45f, 6, .5f), rust, false);
                }
                Frame("Silent stage", x, 4.5f, z + 7, 8, 5, glow);
                Box("Suspended microphone", W(x, 4, z + 6.8f), new(.12f, 2f, .12f), white, false);
                Label("NOW PLAYING: YOUR ABSENCE", W(x, 7, z + 6.8f), 0f, 2.4f, Color.white);
                break;
            case 49: // orrery of lost hours
                for (int side = -1; side <= 1; side += 2)
                for (int line = -1; line <= 1; line += 2)
                {
                    var rx = x + side * 5; var rz = z + line * 3.5f;
                    Pedestal(rx, rz, "TIME DEPOSIT", amber);
                    Frame("Hourglass cage", rx, 2.4f, rz, 1.8f, 2.4f, rust);
                    Sculpture("Frozen hour", PrimitiveType.Sphere, W(rx, 2.4f, rz), Vector3.one * .8f, amber);
                    // The label is 1977 + Variant + line, so with Variant 0 the front pair reads
                    // 1976 and the back pair reads 1978.
                    Label((1977 + r.Variant + line).ToString(), W(rx, 3.9f, rz), 0f, 2f, Color.white);
                }
                Ring(x, 5.5f, z, 3f, glow, 1);
                break;
            case 50: // cartography alcove leading to unexplored space
                for (int side = -1; side <= 1; side += 2)
                {
                    Pedestal(x + side * 5, z - 3.5f, "UNLISTED COORDINATES", teal);
                    Frame("Map easel", x + side * 5, 2.6f, z + 3.5f, 3, 3, white);
                }
                // Twelve stars spaced π/6 apart (30 degrees) close a full radius-6 circle.
                for (int star = 0; star < 12; star++)
                {
                    var angle = star * Mathf.PI / 6f;
                    var rx = x + Mathf.Cos(angle) * 6f; var rz = z + Mathf.Sin(angle) * 6f;
                    // Star heights cycle through 5.2, 5.6 and 6.0 with star % 3, and stars 0, 3, 6
                    // and 9 are amber. Each star's filament rises to 6.1.
                    Sculpture("Charted star", PrimitiveType.Sphere, W(rx, 5.2f + star % 3 * .4f, rz), Vector3.one * .3f, star % 3 == 0 ? amber : teal);
                    Box("Coordinate filament", W(rx, 6.1f, rz), new(.025f, 1.4f, .025f), white, false);
                }
                Ring(x, 5.6f, z, 6, teal);
                break;
            case 51: // laundry of weightless uniforms
                for (int side = -1; side <= 1; side += 2)
                for (int line = -1; line <= 1; line += 2)
                {
                    var rx = x + side * 5; var rz = z + line * 3.5f;
                    Box("Industrial washer", W(rx, 1f, rz), new(2f, 2f, 1.5f), tile, true);
                    Sculpture("Washer aperture", PrimitiveType.Sphere, W(rx, 1f, rz - .8f), new(1.3f, 1.3f, .1f), dark);
                    Box("Washer controls", W(rx, 1.8f, rz - .77f), new(1.5f, .1f, .05f), glow, false);
                    var uniform = Box("Weightless uniform", W(rx, 4.5f, rz), new(1.4f, .04f, 2f), rust, false);
                    // The last argument is side + line, which gives -2, 0, 0 and +2, so the two
                    // diagonal uniforms get the same value.
                    Animate(uniform, new(0, 1, .2f), 5f, .25f, side + line);
                }
                break;
            case 52: // impossible library that is warm to the touch
                for (int side = -1; side <= 1; side += 2)
                {
                    Frame("Furnace bookshelf", x + side * 5, 3, z + 3.5f, 3.5f, 5, rust);
                    for (int shelf = 0; shelf < 4; shelf++)
                    {
                        Box("Heated shelf", W(x + side * 5, 1 + shelf, z + 3.5f), new(3.3f, .12f, 1.5f), dark, false);
                        // Five books per shelf, 0.6 apart, starting at 1.2 left of the shelf
                        // centre. The book at index Variant % 5 is amber on every shelf.
                        for (int book = 0; book < 5; book++)
                            Box("Ember volume", W(x + side * 5 - 1.2f + book * .6f, 1.4f + shelf, z + 3.5f), new(.35f, .6f, 1f), book == r.Variant % 5 ? amber : rust, false);
                    }
                    Pedestal(x + side * 5, z - 3.5f, "FIREPROOF MEMORIES", red);
                }
                break;
            case 53: // museum cases of passenger relics
                for (int side = -1; side <= 1; side += 2)
                for (int line = -1; line <= 1; line += 2)
                {
                    var rx = x + side * 5; var rz = z + line * 3.5f;
                    Pedestal(rx, rz, side == line ? "LAST TICKET" : "LEFT BEHIND", glow);
                    Frame("Museum case", rx, 2.4f, rz, 2.4f, 3, teal);
                    // The side == line corners get a flat white ticket slab. The other two get an
                    // upright rust block, matching the LAST TICKET / LEFT BEHIND inscriptions.
                    var relic = Box("Passenger relic", W(rx, 2.2f, rz), side == line ? new(.8f, .05f, 1.2f) : new(.8f, 1f, .4f), side == line ? white : rust, false);
                    Animate(relic, Vector3.up, 8f, .12f, side + line);
                }
                break;
            case 54: // storm cabinet
                for (int side = -1; side <= 1; side += 2)
                for (int line = -1; line <= 1; line += 2)
                {
                    var rx = x + side * 5; var rz = z + line * 3.5f;
                    Pedestal(rx, rz, side == line ? "BOTTLED THUNDER" : "SEALED FOG", teal);
                    Frame("Weather cabinet", rx, 2.8f, rz, 2.6f, 3.6f, rust);
                    Sculpture("Stored cloud", PrimitiveType.Sphere, W(rx, 3.1f, rz), new(2f, .9f, 1.3f), tile);
                    for (int bolt = 0; bolt < 3; bolt++)
                    {
                        // Three bolts at rx-0.35, rx and rx+0.35 step down from a height of 2.1 to
                        // 1.6 and alternate their tilt: +30, -30, +30 degrees.
                        var b = Box("Frozen lightning", W(rx + (bolt - 1) * .35f, 2.1f - bolt * .25f, rz), new(.08f, .7f, .08f), glow, false);
                        b.transform.rotation = Quaternion.Euler(0, 0, bolt % 2 == 0 ? 30 : -30);
                    }
                }
                break;
            case 55: // banquet hall for passengers who never arrived
                for (int side = -1; side <= 1; side += 2)
                for (int line = -1; line <= 1; line += 2)
                {
                    var rx = x + side * 5; var rz = z + line * 3.5f;
                    // The tabletop is 0.15 thick and centred at 1, so its surface is at 1.075. The
                    // plates at 1.12 rest just above it, and the feet stand at rx±1.
                    Box("Unclaimed dining table", W(rx, 1f, rz), new(3f, .15f, 2f), tile, true);
                    for (int leg = -1; leg <= 1; leg += 2)
                        Box("Banquet table foot", W(rx + leg, .5f, rz), new(.15f, 1f, 1.5f), rust, true);
                    for (int setting = -1; setting <= 1; setting += 2)
                    {
                        Sculpture("Empty plate", PrimitiveType.Cylinder, W(rx + setting * .7f, 1.12f, rz), new(.65f, .035f, .65f), white);
                        Box("Waiting cutlery", W(rx + setting * .7f + .4f, 1.13f, rz), new(.035f, .025f, .6f), rust, false);
                    }
                    Box("Cold candle", W(rx, 1.6f, rz), new(.15f, 1f, .15f), white, false);
                    Sculpture("Unmoving flame", PrimitiveType.Sphere, W(rx, 2.2f, rz), new(.12f, .3f, .12f), amber);
                }
                break;
        }
    }

    /// <summary>
    /// Loads an image embedded in this assembly under "PlatformZero.Art." + name into a new
    /// mipmapped texture. It records the texture in detailTextures and returns it.
    /// </summary>
    Texture2D ReadArt(string name, bool repeat)
    {
        // A null stream means no resource has that name, and that ends the call with an exception.
        using var stream = typeof(Station).Assembly.GetManifestResourceStream("PlatformZero.Art." + name)
            ?? throw new InvalidOperationException("Missing bundled art: " + name);
        using var memory = new MemoryStream(); stream.CopyTo(memory);
        // The 2x2 size is only a starting point, because LoadImage resizes the texture to the
        // decoded image. The true argument requests a mip chain.
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, true);
        // The final true makes the texture non-readable on the CPU after upload. On a decode
        // failure the half-made texture is destroyed before throwing, so it never reaches
        // detailTextures.
        if (!ImageConversion.LoadImage(texture, memory.ToArray(), true)) { Destroy(texture); throw new InvalidOperationException("Invalid art: " + name); }
        texture.name = "P0 bundled " + name;
        // Wall and floor art tiles, so it repeats. Pictures are clamped so that their edges do not
        // bleed across.
        texture.wrapMode = repeat ? TextureWrapMode.Repeat : TextureWrapMode.Clamp;
        texture.filterMode = FilterMode.Trilinear;
        texture.anisoLevel = 4;
        // Each call adds a new texture to the list, even for a name loaded before.
        detailTextures.Add(texture);
        return texture;
    }

    /// <summary>
    /// Creates a white, low-smoothness material showing one bundled picture. Each call reads and
    /// decodes the file again, so every material gets its own texture.
    /// </summary>
    Material PictureMaterial(string name)
    {
        var material = Mat(name, Color.white);
        material.SetColor("_BaseColor", Color.white);
        // The repeat argument is false: a picture covers its surface once instead of tiling.
        material.SetTexture("_BaseColorMap", ReadArt(name, false));
        material.SetFloat("_Smoothness", .08f);
        return material;
    }

    /// <summary>
    /// Fills the gallery material fields: it adds repeating wall and floor textures to the existing
    /// tile and floorTile materials, then creates the two photographs, the masterpiece and the gold
    /// gilding.
    /// </summary>
    void BuildGalleryMaterials()
    {
        // tile and floorTile must already be assigned, because this only adds a texture map to
        // them.
        tile.SetTexture("_BaseColorMap", ReadArt("wall.png", true));
        floorTile.SetTexture("_BaseColorMap", ReadArt("floor.png", true));
        photographs = new[] { PictureMaterial("platform-photo.png"), PictureMaterial("canteen-photo.png") };
        masterpiece = PictureMaterial("masterpiece.png");
        // The base colour is set again after Mat, and gilding gets a metallic value of 0.65 so
        // that it reads as gold leaf rather than paint.
        gilding = Mat("Masterpiece antique gilt", new(.55f, .4f, .16f), 0f);
        gilding.SetColor("_BaseColor", new(.55f, .4f, .16f));
        gilding.SetFloat("_Metallic", .65f);
    }
}
