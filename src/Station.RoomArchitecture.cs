/*
 * Generates the station's physical layout from `plan`: a passage for each room link, a departure
 * board, the walls, lamps, furniture, loot points and decoration of each room, a separate red
 * waiting room, an inactive train, and relocated exterior exits, then bakes navigation over all of
 * it. Room building appends candidate points to `loot`, and exit placement appends to
 * `exitArrivals`. `BakeNavigation` reads both lists to prove every room and exit is reachable and
 * to prune unreachable loot, so it must run after them. Interactive props share `buttons` and
 * `InteractTrigger` setup through `AddButton` and `AddInteraction`.
 */
using System;
using System.Linq;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.Rendering.HighDefinition;
using Unity.AI.Navigation;
using DunGen;
using TMPro;

namespace PlatformZero {
 public sealed partial class Station {
    /// <summary>
    /// Parents with worldPositionStays false and only then assigns world position and rotation, so
    /// the given coordinates are used as world values. The fixed 12×4 rect with wrapping off keeps
    /// multi-line text broken only at explicit newlines.
    /// </summary>
    TextMeshPro Label(string text,Vector3 position,float yaw,float size,Color color){
      GameObject g=new GameObject("Sign: "+text); g.transform.SetParent(transform,false); g.transform.position=position;g.transform.rotation=Quaternion.Euler(0,yaw,0);
      TextMeshPro t=g.AddComponent<TextMeshPro>(); t.font=font;t.text=text;t.fontSize=size;t.color=StationColor(color);t.alignment=TextAlignmentOptions.Center;t.rectTransform.sizeDelta=new Vector2(12,4);t.enableWordWrapping=false;return t;
    }
    /// <summary>
    /// The diffuser colour is picked by the red channel: anything above 0.7 red gets `amber`,
    /// otherwise `teal`. The seven slats sit 0.24 apart, from −0.72 to +0.72.
    /// </summary>
    void Lamp(Vector3 position,Color color,bool eventLight){
      Box("Fluorescent housing",position+Vector3.up*.14f,new Vector3(2,.18f,.4f),dark,false);Box("Lamp diffuser",position,new Vector3(1.85f,.06f,.28f),color.r>.7f?amber:teal,false);for(int end=-1;end<=1;end+=2)DBox(position+Vector3.right*end*.91f,new Vector3(.08f,.13f,.35f),rust,0);
      for(int i=0;i<7;i++)DBox(position+new Vector3(-.72f+i*.24f,-.045f,0),new Vector3(.035f,.035f,.32f),dark,0);
      // The light sits 0.2 below the fixture, and its colour is blended 78% toward a near-white,
      // so the requested tint only shades it.
      GameObject g=new GameObject("Station light");g.transform.SetParent(transform,false);g.transform.position=position-Vector3.up*.2f;Light l=g.AddComponent<Light>();l.type=LightType.Point;l.color=Color.Lerp(StationColor(color),new Color(.92f,.93f,.86f),.78f);l.range=eventLight?18:14;l.shadows=LightShadows.None;
      // Event lights are brighter (4400 vs 1100 lumens, range 18 vs 14) and are the only ones
      // recorded in `lights`. The red room's lamp is built with false and is not recorded.
      HDAdditionalLightData h=g.AddComponent<HDAdditionalLightData>();h.SetIntensity(eventLight?4400:1100,LightUnit.Lumen);if(eventLight)lights.Add(l);
    }

    /// <summary>
    /// Builds one corridor per `plan.Links` entry, bridging the gap between the facing walls of its
    /// two rooms, then places the entrance identity and departure board in room 0.
    /// </summary>
    void BuildPassages(){
      int n=0;
      foreach(var link in plan.Links){
        // Rooms sharing a Z are joined along X, otherwise along Z. The X of a Z-axis passage is
        // taken from room a alone. `lower` is the room with the smaller coordinate on that axis.
        var a=plan.Rooms[link.A];var b=plan.Rooms[link.B];bool horizontal=a.Z==b.Z;var lower=horizontal?(a.X<b.X?a:b):(a.Z<b.Z?a:b);var higher=lower==a?b:a;
        // The passage covers only the gap between the two rooms. Example: a at X 0 width 20 and b
        // at X 40 width 20 give start 10, end 30, center 20 and len 20.
        float start=horizontal?lower.X+lower.Width/2:lower.Z+lower.Depth/2;float end=horizontal?higher.X-higher.Width/2:higher.Z-higher.Depth/2;float center=(start+end)/2;float len=end-start;float x=horizontal?center:a.X;float z=horizontal?a.Z:center;
        // Floor top is at 0 (0.6 thick, centered −0.3), and the ceiling spans 4.5–4.9. The side
        // walls below run 0–4.6, just reaching into the ceiling slab.
        Box("Connecting passage floor",W(x,-.3f,z),new Vector3(horizontal?len:link.Width,.6f,horizontal?link.Width:len),concrete,true);Box("Connecting passage ceiling",W(x,4.7f,z),new Vector3(horizontal?len:link.Width,.4f,horizontal?link.Width:len),concrete,true);
        for(int side=-1;side<=1;side+=2)Box("Passage wall",W(x+(horizontal?0:side*link.Width/2),2.3f,z+(horizontal?side*link.Width/2:0)),new Vector3(horizontal?len:.4f,4.6f,horizontal?.4f:len),tile,true);
        Box("Route stripe",W(x,.025f,z),new Vector3(horizontal?len:.12f,.02f,horizontal?.12f:len),amber,false);Lamp(W(x,4.2f,z),link.Style==2?new Color(1,.18f,.12f):new Color(1,.65f,.3f),true);DecoratePassage(x,z,len,horizontal,link);DetailPassage(x,z,len,horizontal,link);
        // `n` is tested before it is incremented, so passages 0, 3, 6… get a sign. The printed
        // sector uses the incremented value, giving "01", "04", "07".
        if(n++%3==0)IdentitySign(W(x+(horizontal?0:-link.Width/2+.28f),2.7f,z+(horizontal?link.Width/2-.28f:0)),horizontal?0:-90,4.5f,false,"COMPANY TRANSIT / SECTOR "+n.ToString("00"));
      }
      // The board is centered on room 0 at height 3.7 and is 0.25 deep.
      EntranceIdentity();var entrance=plan.Rooms[0];Box("Departure board",W(entrance.X,3.7f,entrance.Z),new Vector3(8,1.3f,.25f),dark,false);
      // A −0.16 Z offset puts the text just past the board's −Z face, which lies at −0.125. The
      // label is kept in `board`.
      board=Label("PLATFORM 0\nLAST SERVICE   00:00\nDESTINATION: HOME",W(entrance.X,3.7f,entrance.Z-.16f),0,3.6f,new Color(1,.65f,.2f));
    }

    /// <summary>
    /// Builds the wall on one side of a room: dx ±1 picks an X-facing wall spanning the depth, and
    /// dz ±1 picks a Z-facing wall spanning the width. Walls are 0.4 thick and centered on the room
    /// edge.
    /// </summary>
    void RoomWall(StationPlan.Room room,int dx,int dz,bool opening){
      bool vertical=dx!=0;float thickness=vertical?room.Depth:room.Width;float cx=room.X+dx*room.Width/2f,cz=room.Z+dz*room.Depth/2f;
      if(!opening){Box("Sealed room wall",W(cx,room.Height/2,cz),new Vector3(vertical?.4f:thickness,room.Height,vertical?thickness:.4f),tile,true);return;}
      // An opening leaves a 4-wide gap in the middle. Each side piece is (span−4)/2 wide, centered
      // at ±(2+side/2). Example: span 20 gives pieces 8 wide centered at ±6, covering 2–10 on each
      // side.
      float side=(thickness-4)/2;for(int end=-1;end<=1;end+=2){float p=end*(2+side/2);Box("Doorway side",W(cx+(vertical?0:p),room.Height/2,cz+(vertical?p:0)),new Vector3(vertical?.4f:side,room.Height,vertical?side:.4f),tile,true);}
      // The lintel fills from the 3.6 door height up to the room height.
      Box("Doorway lintel",W(cx,(room.Height+3.6f)/2,cz),new Vector3(vertical?.4f:4,room.Height-3.6f,vertical?4:.4f),concrete,true);
    }
    /// <summary>
    /// Builds a bench rotated by yaw. All later parts are placed from the seat's rotated right and
    /// forward vectors.
    /// </summary>
    void Bench(float x,float z,float yaw=0){
      var bench=Box("Empty bench",W(x,.55f,z),new Vector3(2.5f,.16f,.65f),rust,true);bench.transform.rotation=Quaternion.Euler(0,yaw,0);
      // The seat's rotation must be set before this line, since the back, legs, cushions and
      // armrests read the seat's forward and right.
      var back=Box("Bench back",bench.transform.position+bench.transform.forward*.27f+Vector3.up*.5f,new Vector3(2.5f,.85f,.12f),dark,true);back.transform.rotation=bench.transform.rotation;
      for(int side=-1;side<=1;side+=2)Box("Bench leg",bench.transform.position+bench.transform.right*side*.9f-Vector3.up*.3f,new Vector3(.1f,.6f,.4f),dark,true);
      for(int slat=-1;slat<=1;slat++){var p=bench.transform.position+bench.transform.right*slat*.8f;DBox(p+Vector3.up*.13f,new Vector3(.73f,.14f,.56f),fabric,yaw);DBox(p+bench.transform.forward*.23f+Vector3.up*.49f,new Vector3(.73f,.62f,.12f),fabric,yaw);}
      for(int side=-1;side<=1;side+=2){var p=bench.transform.position+bench.transform.right*side*1.17f;Rod(p-bench.transform.forward*.24f,p-bench.transform.forward*.24f+Vector3.up*.38f,.065f,brass);Rod(p-bench.transform.forward*.24f+Vector3.up*.38f,p+bench.transform.forward*.25f+Vector3.up*.38f,.065f,brass);}
    }

    /// <summary>
    /// Builds room i at its plan position and size, then runs the decoration passes in a fixed
    /// order. `FlushDetails` comes last so it receives everything the earlier detail calls
    /// produced.
    /// </summary>
    void BuildRoom(int i){
      var r=plan.Rooms[i];float x=r.X,z=r.Z,hd=r.Depth/2f;string type=StationPlan.Names[r.Kind];
      Box(type+" floor",W(x,-.3f,z),new Vector3(r.Width,.6f,r.Depth),floorTile,true);Box(type+" ceiling",W(x,r.Height+.2f,z),new Vector3(r.Width,.4f,r.Depth),concrete,true);
      // Directions 0–3 are −X, +X, −Z, +Z. A side opens only when a room sits in the adjacent grid
      // cell and `plan.Connected` links the two. Open sides also get the room type labelled above
      // the doorway, 0.25 inside the wall and turned by yaw to face into the room.
      for(int d=0;d<4;d++){int dx=d==0?-1:d==1?1:0,dz=d==2?-1:d==3?1:0;bool open=false;for(int k=0;k<plan.Rooms.Length;k++)if(plan.Rooms[k].CellX==r.CellX+dx&&plan.Rooms[k].CellZ==r.CellZ+dz&&plan.Connected(i,k))open=true;RoomWall(r,dx,dz,open);if(open)Label(type,W(x+dx*(r.Width/2-.25f),3.85f,z+dz*(hd-.25f)),dx!=0?-dx*90:dz<0?180:0,2.3f,Color.white);}
      float lampHeight=Math.Min(r.Height-.5f,4.5f);
      // Four pendants sit at the quarter points of the room. The cord runs from lampHeight+0.3 up
      // to the ceiling underside, with a length of max(0.2, Height−4.8). Example: Height 6 gives
      // lamp 4.5 and a cord spanning 4.8–6.0.
      for(int li=0;li<4;li++){float lx=x+(li%2==0?-1:1)*r.Width*.25f,lz=z+(li<2?-1:1)*r.Depth*.25f;float cord=r.Height-lampHeight-.3f;if(cord>.1f)Box("Pendant suspension",W(lx,lampHeight+.3f+cord/2,lz),new Vector3(.045f,cord,.045f),dark,false);Lamp(W(lx,lampHeight,lz),r.Variant%2==0?new Color(.3f,.85f,.7f):new Color(1,.62f,.28f),true);}
      // Furniture pockets are at (±5, ±3.5) and are used only when Kind is below 20. Each room
      // also adds eight loot candidates at (±2.5, ±5.5) and (±2.5, ±2.5); `BakeNavigation` later
      // prunes and snaps them.
      for(int j=0;j<4;j++){float fx=x+(j%2==0?-5:5),fz=z+(j<2?-3.5f:3.5f);if(r.Kind<20)Furnish(r,fx,fz,j);loot.Add(W(x+(j%2==0?-2.5f:2.5f),.25f,z+(j<2?-5.5f:5.5f)));loot.Add(W(x+(j%2==0?-2.5f:2.5f),.25f,z+(j<2?-2.5f:2.5f)));}ShapeRoom(r);DressRoom(r,i);if(r.Kind>=20)BuildSurrealRoom(r);DetailRoom(r,i);UtilityDetails(r,i);TransitDetails(r,i);BuildCallbox(r,i);Label(RoomNotice(r.Kind),W(x-5,3.1f,z+hd-.3f),0,1.9f,Color.white);
      BuildInspectionStation(r,i);
      // A negative `Ticket` means no punch. Punches use button ids 100+Ticket, which keeps them
      // apart from ids passed elsewhere only if those avoid that range.
      if(r.Ticket>=0){AddButton(Box("Old ticket punch",W(x-5,1.25f,z+hd-1.3f),new Vector3(.65f,1.4f,.65f),amber,true),100+r.Ticket,"Punch abandoned ticket : [E]");}
      BuildRoomGallery(r,i);SurfaceDetails(r,i);FlushDetails("Room "+i+" architectural details");
    }
    /// <summary>
    /// Kinds 20 and up read `SurrealNotices[kind−20]`. Kinds 0–19 index the 20 inline notices
    /// directly, and any negative kind throws.
    /// </summary>
    string RoomNotice(int kind)=>kind>=20?SurrealNotices[kind-20]:new[]{"UNCLAIMED SINCE 1977","NO SIGNAL / DO NOT ANSWER","PLEASE KEEP YOUR ORIGINAL FACE","EMPLOYEE OF THE MONTH: STILL MISSING","RETURN TO SENDER / SENDER DECEASED","YOUR NUMBER WILL BE CALLED","POWER DRAW: 0 / HEARTBEATS: 1","WAIT FOR THE SECOND PULSE TO STOP","ERASE YOUR NAME BEFORE LEAVING","FOR THOSE WHO MISSED THE LAST CONNECTION","SOMETHING IS HOLDING ITS BREATH","THEN WHO IS WATCHING?","ALL CLOCKS STOPPED BEFORE YOU ARRIVED","DO NOT WATER AFTER MIDNIGHT","DO NOT CLAIM THE MOVING CASE","IF YOU HEAR YOUR VOICE, DO NOT REPLY","DEFROST CYCLE: 1977 YEARS","PASSENGER COUNT DOES NOT MATCH","REPAIR CREW: NEVER CLOCKED OUT","YOU ARE HERE / SO IS IT"}[kind];
    void Furnish(StationPlan.Room r,float x,float z,int pocket){
      // One pocket per room, Variant%4, is left empty, except in kind 19.
      if(pocket==r.Variant%4&&r.Kind!=19)return;
      switch(r.Kind){
        // Locker labels are Kind×100 + pocket×3 + idx + 2, zero-padded to three digits. Example:
        // kind 4, pocket 1, idx −1 gives "404". Labels sit at z−0.72, just past the 1.4-deep
        // cabinet front.
        case 0:case 2:case 4:case 8:case 16:for(int idx=-1;idx<=1;idx++){Box(r.Kind==16?"Frosted cabinet":"Unclaimed storage",W(x+idx,1.3f,z),new Vector3(.85f,2.6f,1.4f),r.Kind==16?tile:dark,true);Label((r.Kind*100+pocket*3+idx+2).ToString("000"),W(x+idx,1.8f,z-.72f),0,1.2f,Color.white);}break;
        case 5:case 7:case 9:case 11:if(r.Kind==7){Box("Quarantine bed",W(x,.7f,z),new Vector3(3,.25f,1.6f),tile,true);Box("Unclaimed patient",W(x,1,z),new Vector3(2.3f,.4f,.8f),dark,false);}else Bench(x,z,(r.Variant%4)*90);
          if(r.Kind==11)Box("Frozen projection",W(x,3.2f,z+1),new Vector3(3,1.6f,.1f),white,false);if(r.Kind==9){Box("Offering plinth",W(x,1,z+1),new Vector3(.8f,2,.6f),dark,true);Box("Broken halo",W(x,3,z+1),new Vector3(1.5f,.12f,.15f),amber,false);}break;
        // Gauge offsets are −1..1; the one equal to `Variant` is red, and any other Variant leaves
        // all three teal.
        case 6:case 10:case 18:Box(r.Kind==10?"Pressure vessel":r.Kind==6?"Dormant turbine":"Maintenance engine",W(x,1.2f,z),new Vector3(3,2.4f,2),rust,true);for(int g=-1;g<=1;g++)Box("Unmoving gauge",W(x+g,1.7f,z-1.02f),new Vector3(.45f,.45f,.05f),g==r.Variant?red:teal,false);break;
        case 13:Box("Planter",W(x,.45f,z),new Vector3(3,.9f,2),rust,true);for(int p=-1;p<=1;p++){Box("Dead stem",W(x+p,1.6f,z),new Vector3(.1f,2.2f,.1f),dark,false);Box("Petrified growth",W(x+p,2.4f,z),new Vector3(.8f,.15f,.8f),teal,false);}break;
        case 14:case 17:Box("Baggage conveyor",W(x,.8f,z),new Vector3(3.5f,.3f,2),dark,true);for(int b=-1;b<=1;b++)Box("Sealed case",W(x+b,1.2f,z),new Vector3(.8f,.5f,1),rust,true);if(r.Kind==17)Box("Scanner hood",W(x,2.2f,z+.8f),new Vector3(3.5f,2,.25f),tile,true);break;
        // Covers kinds 1, 3, 12, 15 and 19 among 0–19. Kind 3, matched by no inner test, gets the
        // meal.
        default:Box("Work table",W(x,1,z),new Vector3(3.5f,.2f,2),tile,true);for(int s=-1;s<=1;s+=2)Box("Table support",W(x+s*1.3f,.5f,z),new Vector3(.2f,1,1.5f),dark,true);
          if(r.Kind==12){for(int c=-1;c<=1;c++){Box("Stopped clock",W(x+c,1.6f,z),new Vector3(.7f,.9f,.2f),dark,true);Label("00:00",W(x+c,1.6f,z-.12f),0,1,Color.yellow);}}else if(r.Kind==19){Box("Miniature railway",W(x,1.15f,z),new Vector3(3,.08f,1.6f),dark,false);for(int m=-1;m<=1;m++)Box("Tiny station",W(x+m,1.4f,z),new Vector3(.7f,.5f,.5f),m==r.Variant?red:tile,false);}
          else if(r.Kind==1||r.Kind==15){for(int ph=-1;ph<=1;ph++){Box("Silent receiver",W(x+ph,1.5f,z),new Vector3(.8f,.8f,.8f),dark,true);Box("Receiver dial",W(x+ph,1.6f,z-.42f),new Vector3(.5f,.15f,.04f),teal,false);}}
          else Box("Untouched meal",W(x,1.2f,z),new Vector3(.6f,.15f,.6f),dark,false);break;
      }
    }

    /// <summary>
    /// Builds an enclosed 12×18 waiting room away from the station grid: walls at Z 15/33 and X
    /// 994/1006, lit by a non-event red lamp. `detentionCountdown` keeps the label facing the front
    /// wall so its text can be changed later.
    /// </summary>
    void BuildRedRoom(){
      Box("Waiting room foundation",W(1000,-.3f,24),new Vector3(12,.6f,18),dark,true);Box("Waiting room ceiling",W(1000,4.2f,24),new Vector3(12,.4f,18),dark,true);
      Box("Waiting room back",W(1000,2,33),new Vector3(12,4,.4f),concrete,true);Box("Waiting room front",W(1000,2,15),new Vector3(12,4,.4f),concrete,true);Box("Waiting room left",W(994,2,24),new Vector3(.4f,4,18),concrete,true);Box("Waiting room right",W(1006,2,24),new Vector3(.4f,4,18),concrete,true);Lamp(W(1000,3.6f,24),new Color(1,.02f,.02f),false);
      Label("YOU ARE EARLY.\nWE WERE EXPECTING YOUR REPLACEMENT.",W(1000,2.7f,32.7f),0,3.2f,Color.red);detentionCountdown=Label("INSPECTION / AUTOMATIC RETURN IN 12s",W(1000,2.5f,15.3f),180,2.1f,Color.white);
      GameObject bell=Box("Return bell",W(1000,1.1f,16),new Vector3(.6f,.4f,.6f),amber,true);AddButton(bell,ReturnBell,"Request return : [E]");
      // Eight benches line the side walls at Z 20, 23, 26 and 29, turned to face the aisle.
      for(int i=0;i<4;i++){Bench(996,20+i*3,90);Bench(1004,20+i*3,-90);}Conductor(W(1000,0,31),Quaternion.identity);
    }
    /// <summary>
    /// Builds the train under `Origin` and leaves it inactive.
    /// </summary>
    void BuildTrain(){
      train=new GameObject("The last service");train.transform.SetParent(transform,false);train.transform.position=Origin;
      // Reparenting with worldPositionStays true keeps each part where it was placed.
      GameObject carriage=Box("Ghost carriage",W(0,1.6f,0),new Vector3(2.6f,3,7),dark,false);carriage.transform.SetParent(train.transform,true);
      for(int side=-1;side<=1;side+=2)for(int section=-1;section<=1;section++){GameObject g=Box("Unoccupied window",W(side*1.32f,2,section*2),new Vector3(.04f,1.1f,1.4f),amber,false);g.transform.SetParent(train.transform,true);if(section==0){GameObject p=Box("Passenger silhouette",W(side*1.35f,2.05f,0),new Vector3(.05f,.8f,.35f),dark,false);p.transform.SetParent(train.transform,true);}}
      train.SetActive(false);
    }
    /// <summary>
    /// Moves every exterior-side teleport into station rooms and turns its arrival point and
    /// trigger into an exit.
    /// </summary>
    void BuildExits(){
      var exits=FindObjectsOfType<EntranceTeleport>().Where(e=>!e.isEntranceToBuilding).OrderBy(e=>e.entranceId).ToArray();
      if(!exits.Any(e=>e.entranceId==0))throw new InvalidOperationException("No original main entrance found.");
      // Each room offers four wall sockets, one per side, which limits how many exits can be
      // placed.
      if(exits.Length>plan.Rooms.Length*4)throw new InvalidOperationException("Too many exterior exits for station sockets.");
      // Room 0 comes first, then the other rooms from the largest `plan.Distances` value down.
      var orderedRooms=new[]{0}.Concat(Enumerable.Range(1,plan.Rooms.Length-1).OrderByDescending(i=>plan.Distances[i])).ToArray();
      for(int n=0;n<exits.Length;n++){
        var teleport=exits[n];bool main=teleport.entranceId==0;var room=plan.Rooms[orderedRooms[n%orderedRooms.Length]];
        // Exit n goes to ordered room n%count, on wall side n/count: +Z, +X, −Z, −X. Example: 5
        // rooms and 7 exits put exits 0–4 on the +Z walls, and exits 5 and 6 on the +X walls of
        // room 0 and the most distant room. With ids sorted ascending, the main entrance normally
        // lands first, in room 0.
        int side=n/orderedRooms.Length;var normal=side==0?Vector3.forward:side==1?Vector3.right:side==2?Vector3.back:Vector3.left;var along=side%2==0?Vector3.right:Vector3.forward;
        // The trigger, 0.3 thick and centered 0.35 in, sits flush against the wall's inner face at
        // 0.2. The arrival point is 1.8 in. The 5-unit shift along the wall keeps the 2.2-wide
        // trigger (3.9–6.1) clear of the 4-wide doorway.
        float length=side%2==0?room.Depth/2:room.Width/2;var center=W(room.X,0,room.Z);Vector3 triggerCenter=center+normal*(length-.35f)+along*5+Vector3.up*1.5f,arrival=center+normal*(length-1.8f)+along*5+Vector3.up*.15f;
        // The original rotation is captured before it is overwritten; the restore action
        // null-checks because the teleport may be destroyed by then.
        exitArrivals.Add(arrival);Move(teleport.entrancePoint,arrival);var old=teleport.entrancePoint.rotation;restores.Add(()=>{if(teleport!=null&&teleport.entrancePoint!=null)teleport.entrancePoint.rotation=old;});
        teleport.entrancePoint.rotation=Quaternion.LookRotation(-normal);
        var trigger=Box("Genuine exit "+teleport.entranceId,triggerCenter,side%2==0?new Vector3(2.2f,3,.3f):new Vector3(.3f,3,2.2f),teal,true);
        // Only the local, living player is teleported.
        AddInteraction(trigger,"Leave station : [E]",p=>{if(p==Local()&&!p.isPlayerDead)teleport.TeleportPlayer();});
        var yaw=side==0?0:side==1?-90:side==2?180:90;Label(main?"SURFACE / MAIN EXIT\nVERIFIED COMPANY SEAL":"SURFACE / FIRE EXIT\nVERIFIED COMPANY SEAL",triggerCenter-normal*.21f+Vector3.up*2.2f,yaw,2.2f,Color.cyan);
      }
    }
    /// <summary>
    /// Records the prop's position under id (a duplicate id throws), and on interaction the local
    /// player sends the id through `Plugin.Instance.Request`.
    /// </summary>
    void AddButton(GameObject obj,int id,string tip){buttons.Add(id,obj.transform.position);AddInteraction(obj,tip,p=>{if(p==Local())Plugin.Instance.Request(id);});}
    void AddInteraction(GameObject obj,string tip,UnityAction<PlayerControllerB> action){
      // Throws if the layer is missing. Every event field gets a fresh instance so none is left
      // null, and the one-second cooldown limits repeat presses.
      int interact=LayerMask.NameToLayer("InteractableObject");if(interact<0)throw new InvalidOperationException("InteractableObject layer unavailable.");obj.layer=interact;obj.tag="InteractTrigger";InteractTrigger trigger=obj.AddComponent<InteractTrigger>();trigger.interactable=true;trigger.hoverTip=tip;trigger.hoverIcon=hand;trigger.disableTriggerMesh=false;trigger.oneHandedItemAllowed=true;trigger.twoHandedItemAllowed=true;trigger.holdInteraction=false;trigger.interactCooldown=true;trigger.cooldownTime=1;trigger.onInteract=new InteractEvent();trigger.onInteract.AddListener(action);trigger.onInteractEarly=new InteractEvent();trigger.onInteractEarlyOtherClients=new InteractEvent();trigger.onStopInteract=new InteractEvent();trigger.onCancelAnimation=new InteractEvent();trigger.holdingInteractEvent=new InteractEventFloat();
    }
    /// <summary>
    /// Bakes one `NavMeshSurface` per agent type from child physics colliders, then fails the build
    /// if any room or exit is unreachable from `MainArrival`.
    /// </summary>
    void BakeNavigation(){
      // Pushes transforms set this frame to the physics colliders, since the bake reads colliders
      // rather than transforms.
      Physics.SyncTransforms();
      for(int a=0;a<NavMesh.GetSettingsCount();a++){var surface=gameObject.AddComponent<NavMeshSurface>();surface.agentTypeID=NavMesh.GetSettingsByIndex(a).agentTypeID;surface.collectObjects=CollectObjects.Children;surface.useGeometry=NavMeshCollectGeometry.PhysicsColliders;surface.BuildNavMesh();}
      // The origin is `MainArrival` snapped to the mesh within 2 units.
      if(!NavMesh.SamplePosition(MainArrival,out NavMeshHit hit,2,NavMesh.AllAreas))throw new InvalidOperationException("Station navigation failed to bake.");
      var path=new NavMeshPath();Vector3 origin=hit.position;
      foreach(var p in exitArrivals.Concat(plan.Rooms.Select(r=>W(r.X,.2f,r.Z)))){
        if(!NavMesh.SamplePosition(p,out hit,1,NavMesh.AllAreas)||!NavMesh.CalculatePath(origin,hit.position,NavMesh.AllAreas,path)||path.status!=NavMeshPathStatus.PathComplete)throw new InvalidOperationException("A station room or genuine exit is disconnected.");
      }
      // Iterates backward so `RemoveAt` doesn't skip entries. Points are dropped if they sit more
      // than 0.35 from `Origin.y` or lack a complete path; survivors are snapped and lifted 0.25.
      for(int i=loot.Count-1;i>=0;i--){
        if(!NavMesh.SamplePosition(loot[i],out hit,1.5f,NavMesh.AllAreas)||Mathf.Abs(hit.position.y-Origin.y)>.35f||!NavMesh.CalculatePath(origin,hit.position,NavMesh.AllAreas,path)||path.status!=NavMeshPathStatus.PathComplete)loot.RemoveAt(i);
        else loot[i]=hit.position+Vector3.up*.25f;
      }
      // Requires on average two reachable points per room, out of the eight each room offers.
      if(loot.Count<plan.Rooms.Length*2)throw new InvalidOperationException("Not enough reachable loot locations.");
      // The shuffle is seeded from `Seed` and a fixed constant, so the order depends only on
      // `Seed`.
      StationPlan.Shuffle(loot,StationPlan.CreateRandom(Seed,0x53435241u));
    }
 }
}
