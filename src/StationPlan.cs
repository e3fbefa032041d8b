/*
 * Builds a seeded station layout: it picks distinct room kinds, grows a connected set of cells on
 * a 7×7 grid around a centred 3×3 block, joins adjacent cells with a spanning tree plus a few
 * extra loop links, and then sizes and positions each room. A breadth-first search from room 0
 * fills Distances. ReturnRoute and Connected read the finished Links, and ReturnRoute also reads
 * Distances. Every choice comes from one Random, so the order of the draws fixes the layout for a
 * given seed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PlatformZero;
sealed class StationPlan {
    /// <summary>
    /// The index into Names is a room's Kind. The constructor treats 0–19 as small only, 20–43 as
    /// major, 44–55 as large and 56–63 as commercial.
    /// </summary>
    internal static readonly string[] Names=[
        "LEFT LUGGAGE","SIGNAL CONTROL","LOST PROPERTY","STAFF CANTEEN","DEAD LETTER OFFICE",
        "WAITING ROOM","GENERATOR HALL","QUARANTINE WARD","RECORDS ARCHIVE","COMMUTER CHAPEL",
        "PUMP STATION","SCREENING ROOM","CLOCK REPAIR","BOTANICAL STORAGE","BAGGAGE SORTING",
        "RADIO BOOTH","FREEZER","SECURITY CHECK","MAINTENANCE","MODEL RAILWAY",
        "INVERTED APARTMENT","ECLIPSE OBSERVATORY","THE OCEAN ABOVE","STAIRS TO YESTERDAY","THE LISTENING TUNNEL",
        "RED FOREST","CLOCK CATHEDRAL","GRAVITY WELL","ENDLESS OFFICE","BONE CHOIR",
        "VOID AQUARIUM","TELEPHONE ORCHARD","MEMORY GALLERY","DROWNED BALLROOM","NURSERY OF STARS",
        "FALSE NOON","PAPER STORM","TRANSIT COURT","ELEVATOR GRAVEYARD","SERVER ORGAN",
        "LUNAR PLATFORM","PARADOX CHAPEL","GIANTS TOYBOX","THE FINAL DOOR","MIRROR CUSTOMS",
        "GLASS GREENHOUSE","REVERSE ARCHIVE","RAIN ENGINE","THEATRE OF SILENCE","ZERO HOUR BANK",
        "CONSTELLATION OFFICE","MAGNETIC LAUNDRY","FURNACE LIBRARY","MUSEUM OF DEPARTURES","WEATHER EXCHANGE",
        "UNCLAIMED BANQUET","THE PLATFORM BELOW","DEPARTMENT OF ECHOES","HEART OF THE STATION","THE NEGATIVE DARKROOM",
        "LOST HORIZON","ORRERY OF DEBTS","SLEEPER RESERVOIR","DEPARTURE REHEARSAL"];
    internal sealed class Room {
        /// <summary>
        /// CellX and CellZ are grid coordinates from 0 to 6. X and Z are world centres with the
        /// middle column and row at 0. A Ticket of -1 means the room holds no ticket.
        /// </summary>
        internal int Kind,Width,Depth,X,Z,CellX,CellZ,Ticket=-1,Height,Shape,Variant;
        internal bool Trap;
    }
    internal sealed class Link { internal int A,B,Width,Style; }
    /// <summary>
    /// This is the number of link hops from room 0, filled once by the constructor.
    /// </summary>
    internal readonly int[] Distances;
    internal readonly List<Link> Links=[];
    internal readonly Room[] Rooms;
    internal readonly int Length;
    internal StationPlan(int seed) {
        var random=CreateRandom(seed,0x504c4154u);
        // The count is between 40 and 48, so it always fits in the 49 grid cells.
        int count=random.Next(40,49);
        var major=Enumerable.Range(20,24).ToArray();Shuffle(major,random);
        var large=Enumerable.Range(44,12).ToArray();Shuffle(large,random);
        var commercial=Enumerable.Range(56,Names.Length-56).ToArray();Shuffle(commercial,random);
        var smallKinds=Enumerable.Range(0,20).Concat(major.Skip(16)).Concat(large.Skip(4)).Concat(commercial.Skip(4)).ToArray();Shuffle(smallKinds,random);
        // The pools do not overlap, so every kind is distinct. There are 24 fixed picks, plus
        // between 16 and 24 fillers taken from the pool of 40 small kinds.
        var kinds=large.Take(4).Concat(major.Take(16)).Concat(commercial.Take(4)).Concat(smallKinds.Take(count-24)).ToArray();Shuffle(kinds,random);
        Rooms=new Room[count];
        // Cell index is x+7*z. This is the 3×3 block centred on cell 24, which is (3,3), so room 0
        // starts at the centre.
        var cells=new List<int>{24,23,25,17,16,18,31,30,32};
        int rotations=random.Next(4);
        // Each pass maps (x,z) to (6-z,x), a quarter turn about the centre. Cell 24 stays fixed,
        // and 17 at (3,2) becomes 25.
        for(int rotation=0;rotation<rotations;rotation++)for(int index=0;index<cells.Count;index++)
            cells[index]=(6-cells[index]/7)+7*(cells[index]%7);
        // Wander adds meaningful junctions and back routes rather than a single corridor.
        while(cells.Count<count) {
            // A free cell is added once for each occupied neighbour, so cells that touch more
            // rooms are likelier to be chosen.
            var options=new List<int[]>();
            for(int source=0;source<cells.Count;source++)for(int cell=0;cell<49;cell++)
                if(!cells.Contains(cell)&&Math.Abs(cell%7-cells[source]%7)+Math.Abs(cell/7-cells[source]/7)==1)
                    options.Add([source,cell]);
            var option=options[random.Next(options.Count)];cells.Add(option[1]);
        }
        var candidates=new List<Link>();
        for(int left=0;left<count;left++)for(int right=left+1;right<count;right++)
            if(Math.Abs(cells[left]%7-cells[right]%7)+Math.Abs(cells[left]/7-cells[right]/7)==1)
                candidates.Add(new Link{A=left,B=right});
        Shuffle(candidates,random);
        var cycles=new List<Link>();
        // Each entry is a component label. A merge relabels every member of B's component with A's
        // label.
        var forest=Enumerable.Range(0,count).ToArray();
        foreach(var candidate in candidates) {
            int ownerA=forest[candidate.A],ownerB=forest[candidate.B];
            // A pair that is already joined would close a loop, so it is kept aside as an optional
            // extra.
            if(ownerA==ownerB){cycles.Add(candidate);continue;}
            Links.Add(candidate);
            for(int index=0;index<count;index++)if(forest[index]==ownerB)forest[index]=ownerA;
        }
        // Next(4,10) yields 4 to 9 extra links, capped by how many loop pairs exist.
        Links.AddRange(cycles.Take(Math.Min(cycles.Count,random.Next(4,10))));
        // These are the cumulative column and row positions with gaps of 38 to 48. Subtracting
        // index 3 centres the grid on the origin.
        var x=new int[7];var z=new int[7];
        for(int index=1;index<7;index++) {
            x[index]=x[index-1]+random.Next(38,49);
            z[index]=z[index-1]+random.Next(38,49);
        }
        foreach(var link in Links){link.Width=random.Next(4,7);link.Style=random.Next(4);}
        for(int index=0;index<count;index++) {
            // Large and commercial kinds are also 20 or above, so they get major sizing too.
            bool majorRoom=kinds[index]>=20;
            // Major rooms get width and depth of 24–32, height 8, 10 or 12, and one of three
            // shapes. Other rooms get 18–24, height 5–7 and shape 0.
            Rooms[index]=new Room{Kind=kinds[index],CellX=cells[index]%7,CellZ=cells[index]/7,X=x[cells[index]%7]-x[3],Z=z[cells[index]/7]-z[3],Width=(majorRoom?24:18)+2*random.Next(majorRoom?5:4),Depth=(majorRoom?24:18)+2*random.Next(majorRoom?5:4),Height=majorRoom?8+2*random.Next(3):5+random.Next(3),Shape=majorRoom?random.Next(3):0,Variant=random.Next(8)};
        }
        // Length is the full Z extent, measured from the nearest room edge to the farthest one.
        Length=Rooms.Max(r=>r.Z+r.Depth/2)-Rooms.Min(r=>r.Z-r.Depth/2);
        // The search runs breadth first from room 0. The grid region and the spanning tree are
        // both connected, so every room receives a distance.
        Distances=Enumerable.Repeat(-1,count).ToArray();Distances[0]=0;
        var queue=new Queue<int>();queue.Enqueue(0);
        while(queue.Count>0) {
            int current=queue.Dequeue();
            foreach(var link in Links) {
                int next=link.A==current?link.B:link.B==current?link.A:-1;
                if(next>=0&&Distances[next]<0){Distances[next]=Distances[current]+1;queue.Enqueue(next);}
            }
        }
        var special=Enumerable.Range(0,count).ToArray();
        Shuffle(special,random);
        // Tickets 0, 1 and 2 go to three different rooms, which may include room 0.
        for(int index=0;index<3;index++)Rooms[special[index]].Ticket=index;
        Shuffle(special,random);
        // With 40 to 48 rooms, this marks 13 to 16 rooms as traps.
        for(int index=0;index<Math.Max(2,count/3);index++)Rooms[special[index]].Trap=true;
    }
    internal int[] ReturnRoute(int start) {
        if(start<0||start>=Rooms.Length)return[];
        // Following descending distance prevents loops.
        var route=new List<int>{start};
        while(start!=0) {
            int next=-1;
            foreach(var link in Links) {
                int neighbour=link.A==start?link.B:link.B==start?link.A:-1;
                // Ties go to the lowest room index, so the same plan always gives the same route.
                if(neighbour>=0&&Distances[neighbour]==Distances[start]-1&&(next<0||neighbour<next))next=neighbour;
            }
            if(next<0) throw new InvalidOperationException("Return service has no connected exit route.");
            route.Add(next);start=next;
        }
        return route.ToArray();
    }
    /// <summary>
    /// Links are undirected, so both orders are checked.
    /// </summary>
    internal bool Connected(int a,int b)=>Links.Any(e=>(e.A==a&&e.B==b)||(e.A==b&&e.B==a));
    internal static void Shuffle<T>(IList<T> values,Random random){
        // Fisher–Yates shuffle, which works in place.
        for(int index=values.Count-1;index>0;index--){int swap=random.Next(index+1);T value=values[index];values[index]=values[swap];values[swap]=value;}
    }
    internal static Random CreateRandom(int seed,uint stream) {
        // This mixes the seed with a stream constant so that different streams from one seed
        // differ. The mask keeps the value non-negative for Random.
        uint value=(uint)seed^stream;value^=value>>16;value*=0x7feb352du;value^=value>>15;
        value*=0x846ca68bu;value^=value>>16;return new Random((int)(value&0x7fffffff));
    }
    /// <summary>
    /// Quotas are clamped to the range 0–5, so the factor runs from 1.0 to 1.25; for example, 3
    /// quotas give 1.15.
    /// </summary>
    internal static float LootFactor(int completedQuotas)=>1f+.05f*Math.Max(0,Math.Min(5,completedQuotas));
    /// <summary>
    /// Only positive weights are averaged, with rounding away from zero, so {0,3,4} gives 4. The
    /// result is at least 1, and the method returns 150 when there are no positive weights.
    /// </summary>
    internal static int FairWeight(IEnumerable<int> weights){var positive=weights.Where(static w=>w>0).ToArray();return positive.Length==0?150:Math.Max(1,(int)Math.Round(positive.Average(static w=>w),MidpointRounding.AwayFromZero));}
}
