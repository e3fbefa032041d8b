/*
 * Builds the furnishings of special station rooms as part of the Station class: a framed gallery
 * picture, one themed set piece per identity room kind, and the inspection intercom with its
 * status labels. Geometry comes from helper calls (DBox, Rod, Label, Frame, Sculpture and others)
 * at positions produced by W. Gallery rolls update masterpieceCount or photographCount and add the
 * picture quad to detailMeshes. BuildInspectionStation fills inspectionControls and
 * inspectionLabels under the same id, and UpdateInspectionLabels reads both, so every control it
 * finds has a label.
 */
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using TMPro;
namespace PlatformZero{public sealed partial class Station:MonoBehaviour{
/// <summary>
/// Places at most one picture per room. GalleryPlan decides from Seed and index whether this is the
/// masterpiece, and otherwise which photograph to use. A negative photograph index with no
/// masterpiece leaves the room bare. The picture hangs at X-5, 3.35 up and 0.85 in from the room's
/// +Z edge, with a dark backing box 0.1 behind it.
/// </summary>
void BuildRoomGallery(StationPlan.Room room,int index){bool hasMasterpiece=GalleryPlan.IsMasterpiece(Seed,index);int photograph=GalleryPlan.Photograph(Seed,index);if(!hasMasterpiece&&photograph<0)return;
// Keep the images' native aspect and scale by the authored width.
Material picture=hasMasterpiece?masterpiece:photographs[photograph];Texture map=picture.GetTexture("_BaseColorMap");float width=hasMasterpiece?3.2f:2.5f,height=width*map.height/map.width,z=room.Z+room.Depth/2f-0.85f,moulding=hasMasterpiece?0.2f:0.085f;Vector3 center=W(room.X-5,3.35f,z);DBox(center+Vector3.forward*.1f,new Vector3(width+.65f,height+.65f,.14f),dark);
// Height follows the texture aspect. For example, a 1024×768 map at width 2.5 gives a height of
// 2.5×768/1024 = 1.875.
var panel=new GameObject(hasMasterpiece?"The Masterpiece":"Station archival photograph");panel.transform.SetParent(transform,false);panel.transform.position=center;
// The quad is centred on the panel origin, and its UVs span the whole texture. Seen from -Z,
// triangles 0-1-2 and 0-2-3 wind clockwise, so the face is drawn toward -Z. The mesh is also added
// to detailMeshes.
Mesh quad=new(){name="P0 photograph quad"};quad.vertices=new[]{new Vector3(-width/2,-height/2,0),new Vector3(-width/2,height/2,0),new Vector3(width/2,height/2,0),new Vector3(width/2,-height/2,0)};quad.uv=new[]{new Vector2(0,0),new Vector2(0,1),new Vector2(1,1),new Vector2(1,0)};quad.triangles=new[]{0,1,2,0,2,3};quad.RecalculateNormals();quad.RecalculateBounds();detailMeshes.Add(quad);panel.AddComponent<MeshFilter>().sharedMesh=quad;panel.AddComponent<MeshRenderer>().sharedMaterial=picture;
// The small frame is plain moulding; the masterpiece frame is gilded with an
// inner moulding and corner studs.
for(int side=-1;side<=1;side+=2){DBox(center+new Vector3(side*(width+moulding)/2,0,-.035f),new Vector3(moulding,height+moulding*2,.14f),hasMasterpiece?gilding:rust);DBox(center+new Vector3(0,side*(height+moulding)/2,-.035f),new Vector3(width+moulding*2,moulding,.14f),hasMasterpiece?gilding:rust);
// Only the masterpiece gets outer gilded strips 0.25 beyond the picture edge.
if(hasMasterpiece){DBox(center+new Vector3(side*(width/2+.25f),0,-.08f),new Vector3(.07f,height+.65f,.09f),gilding);DBox(center+new Vector3(0,side*(height/2+.25f),-.08f),new Vector3(width+.65f,.07f,.09f),gilding);
// Three studs sit on each of the top and bottom edges at fixed x offsets of -1.35, 0 and 1.35,
// whatever the picture width. Each is passed 45 as DBox's extra argument.
for(int corner=-1;corner<=1;corner++)DBox(center+new Vector3(corner*1.35f,side*(height/2+.26f),-.14f),new Vector3(.16f,.16f,.06f),gilding,45);}}
// Photograph index 0 gets the ARCHIVE 017 text, and any other index gets ARCHIVE 031. The plaque
// sits height/2+0.62 below the centre. Its label is nudged 0.06 along back so it is not buried in
// the plaque box.
string caption=hasMasterpiece?"THE MASTERPIECE\nUNKNOWN MASTER / PRICELESS\nON LOAN. DO NOT LICK.":(photograph==0?"ARCHIVE 017 / LAST SHIFT\nSIX CLOCKED IN. NONE CLOCKED OUT.":"ARCHIVE 031 / STAFF CANTEEN\nTHE CHAIR WAS EMPTY IN THE NEGATIVE.");Vector3 captionPlace=center+Vector3.down*(height/2+.62f);FrameDetails(center,width,height,hasMasterpiece);DBox(captionPlace,new Vector3(hasMasterpiece?3.6f:3.1f,.55f,.1f),hasMasterpiece?gilding:dark);Label(caption,captionPlace+Vector3.back*.06f,0,hasMasterpiece?1.05f:1.1f,hasMasterpiece?Color.black:Color.white);
// Each call bumps exactly one counter. The masterpiece also gets a 450-lumen, shadowless warm
// point light of range 5, hung just under a gilded mount.
if(hasMasterpiece){masterpieceCount++;
// A warm picture light on a gilded mount above the masterpiece.
Vector3 lampMount=center+Vector3.up*(height/2+.5f)+Vector3.back*.35f;DBox(lampMount,new Vector3(1.2f,.14f,.3f),gilding);var lamp=new GameObject("Masterpiece picture light");lamp.transform.SetParent(transform,false);lamp.transform.position=lampMount+Vector3.down*.15f;var pictureLight=lamp.AddComponent<Light>();pictureLight.type=LightType.Point;pictureLight.color=new Color(1,.9f,.72f);pictureLight.range=5;pictureLight.shadows=LightShadows.None;lamp.AddComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalLightData>().SetIntensity(450,UnityEngine.Rendering.HighDefinition.LightUnit.Lumen);Plugin.Log.LogInfo($"Masterpiece gallery roll: room={index}; seed={Seed}");}else photographCount++;}
/// <summary>
/// Builds a desk whose top is 3 by 1.6 at height 1.05. Each side (±1.2) has a rust leg panel, plus
/// a dark drawer front at ±0.95 and a brass handle on the -Z face.
/// </summary>
void InstrumentDesk(float x,float z,string caption){DBox(W(x,1.05f,z),new Vector3(3,.15f,1.6f),enamel);for(int side=-1;side<=1;side+=2){DBox(W(x+side*1.2f,.5f,z),new Vector3(.16f,1,1.3f),rust);DBox(W(x+side*.95f,.72f,z-.7f),new Vector3(.8f,.4f,.08f),dark);DBox(W(x+side*.95f,.72f,z-.77f),new Vector3(.22f,.055f,.08f),brass);}
// The console carries two dials and five keys 0.25 apart, with the middle one (i==2) amber. A
// paper sheet is passed -8 as its DBox angle and carries five dark ruled lines. The caption floats
// above the console.
DBox(W(x,1.42f,z+.2f),new Vector3(1.55f,.6f,.48f),dark);Dial(x-.38f,1.48f,z-.06f,.21f);Dial(x+.38f,1.48f,z-.06f,.21f);for(int i=0;i<5;i++)DBox(W(x-.5f+i*.25f,1.15f,z-.5f),new Vector3(.12f,.05f,.13f),i==2?amber:brass);DBox(W(x+.9f,1.14f,z+.03f),new Vector3(.48f,.025f,.6f),paper,-8);for(int line=0;line<5;line++)DBox(W(x+.9f,1.158f,z-.15f+line*.065f),new Vector3(.32f,.008f,.015f),dark);Label(caption,W(x,1.98f,z+.2f),0,1.1f,Color.white);}
/// <summary>
/// Rust bands with eight brass rivets, spaced 45° apart at radius 0.82, repeat every 0.85 from
/// y=0.4 while below height. A height of 4.3 gives five bands (0.4 to 3.8), and 2.5 gives three.
/// The side pipe rises to height+0.5.
/// </summary>
void RivetedVessel(float x,float z,float height,Material accent){Rod(W(x,.35f,z),W(x,height,z),1.55f,enamel);for(float y=.4f;y<height;y+=.85f){Rod(W(x,y-.065f,z),W(x,y+.065f,z),1.68f,rust);for(int i=0;i<8;i++)DBox(W(x+Mathf.Sin(i*Mathf.PI/4)*.82f,y,z+Mathf.Cos(i*Mathf.PI/4)*.82f),Vector3.one*.085f,brass);}DBox(W(x,height*.55f,z-.8f),new Vector3(.55f,height*.48f,.12f),dark);for(int i=0;i<7;i++)DBox(W(x,height*.34f+i*height*.065f,z-.88f),new Vector3(.38f,.05f,.025f),accent);Dial(x+.6f,height-.4f,z-.6f,.2f);Rod(W(x+.72f,.5f,z),W(x+.72f,height+.5f,z),.13f,rust);}
/// <summary>
/// Builds the set piece for room kinds 56 to 63. Any other Kind matches no case and builds nothing.
/// Most cases mirror their items at x±5, with instrument desks at z-3.5.
/// </summary>
void BuildIdentityRoom(StationPlan.Room r,System.Random random,Material glow){float x=r.X,z=r.Z,height=r.Height;
// Kind 56 hangs a concrete slab 1.1 below the ceiling, edged with hazard strips, brass rails and
// nine rust ties.
switch(r.Kind){case 56:
        DBox(W(x,height-1.1f,z),new Vector3(13,.45f,6),concrete);for(int side=-1;side<=1;side+=2){DBox(W(x,height-1.37f,z+side*2.65f),new Vector3(12,.06f,.35f),hazard);DBox(W(x,height-1.65f,z+side*.85f),new Vector3(12,.18f,.12f),brass);for(int mark=0;mark<9;mark++)DBox(W(x-5+mark*1.25f,height-1.48f,z),new Vector3(.18f,.15f,2.4f),rust);}
        // Below the slab hangs an enamel car body. Each long side has six dark windows, each with
        // an amber top strip and a brass mullion.
        DBox(W(x,height-2.55f,z),new Vector3(7,1.6f,1.8f),enamel);DBox(W(x,height-3.4f,z),new Vector3(7.3f,.2f,2),rust);for(int side=-1;side<=1;side+=2)for(int t=0;t<6;t++){DBox(W(x-2.8f+t*1.12f,height-2.55f,z+side*.92f),new Vector3(.82f,.8f,.05f),dark);DBox(W(x-2.8f+t*1.12f,height-2.3f,z+side*.96f),new Vector3(.6f,.06f,.02f),amber);DBox(W(x-2.8f+t*1.12f,height-2.55f,z+side*.96f),new Vector3(.055f,.8f,.02f),brass);}
        for(int side=-1;side<=1;side+=2){InstrumentDesk(x+side*5,z-3.5f,"INVERTED SERVICE / NO BOARDING");Bench(x+side*5,z+3.5f);}
        Label("PLATFORM -1 / LOOK BELOW",W(x,height-3.55f,z-1.03f),0,2,Color.white);
        break;
    case 57:
        // Kind 57 gives each desk side three horns. A rust stem carries five rings stepping back
        // 0.18 each and widening from 0.25 to 1.05; the outermost ring is dark. Four shelves stack
        // 0.28 apart above 4.8, alternating enamel and dark, each hung by a rod to the ceiling.
        for(int side=-1;side<=1;side+=2){InstrumentDesk(x+side*5,z-3.5f,"VOICE DELAY: 27 YEARS");for(int i=0;i<3;i++){float bellX=x+side*5+(i-1)*1.2f;Rod(W(bellX,.3f,z+3.5f),W(bellX,3.3f+i*.4f,z+3.5f),.15f,rust);for(int ring=0;ring<5;ring++)Rod(W(bellX,3.3f+i*.4f,z+3.5f-ring*.18f),W(bellX,3.3f+i*.4f,z+3.36f-ring*.18f),.25f+ring*.2f,ring==4?dark:brass);Dial(bellX,1.8f,z+3.38f,.16f);}for(int floor=0;floor<4;floor++){DBox(W(x+side*5,4.8f+floor*.28f,z+3.5f),new Vector3(3,.08f,.8f),floor%2==0?enamel:dark);Rod(W(x+side*5,4.8f+floor*.28f,z+3.5f),W(x+side*5,height-.4f,z+3.5f),.04f,rust);}}
        break;
    case 58:
        // Kind 58 builds a flattened sphere core. Its seven shutter housings and slits are
        // parented with worldPositionStays true, so they keep their placement and move with the
        // core under Animate. Slit width peaks at 1.65 for i=3 and falls to 1.02 for i=0 and i=6.
        Ring(x,5.2f,z,2.2f,brass,1);var core=Sculpture("Station pulse core",PrimitiveType.Sphere,W(x,5.2f,z),new Vector3(2.2f,2.7f,1.5f),rust);for(int i=0;i<7;i++){float y=4.4f+i*.27f,thickness=1.65f-Mathf.Abs(i-3)*.21f;var housing=Box("Core shutter housing",W(x,y,z-.78f),new Vector3(thickness+.14f,.19f,.13f),dark,false);housing.transform.SetParent(core.transform,true);var slit=Box("Core inspection slit",W(x,y,z-.86f),new Vector3(thickness,.055f,.035f),red,false);slit.transform.SetParent(core.transform,true);}Animate(core,Vector3.up,3,.15f,r.Variant);
        // Seven rust arches 0.9 apart, from x-2.7 to x+2.7, straddle the core from z-1.35 to
        // z+1.35.
        for(int i=0;i<7;i++){float coreX=x-2.7f+i*.9f;Rod(W(coreX,4.05f,z-1.35f),W(coreX,6.7f,z-1.35f),.12f,rust);Rod(W(coreX,6.7f,z-1.35f),W(coreX,6.7f,z+1.35f),.12f,rust);Rod(W(coreX,6.7f,z+1.35f),W(coreX,4.05f,z+1.35f),.12f,rust);}
        // A vessel with red accents sits on each side, and a thick pipe runs from it to a point at
        // x±2, height 6, over the core.
        for(int side=-1;side<=1;side+=2){RivetedVessel(x+side*5,z+3.5f,4.3f,red);InstrumentDesk(x+side*5,z-3.5f,"DRIVE RHYTHM / CREW: +1");Rod(W(x+side*5,4.6f,z+3.5f),W(x+side*2,6,z),.3f,rust);}
        break;
    case 59:
        // Kind 59 gives each side three darkroom trays. Each tray has a paper print passed side*12
        // as its angle, a stand and a lamp box, plus framed negatives at heights 3.4, 4.6 and 5.8
        // on a brass wire to the ceiling.
        for(int side=-1;side<=1;side+=2){InstrumentDesk(x+side*5,z-3.5f,"EXPOSURE: BEFORE ARRIVAL");for(int frame=0;frame<3;frame++){float fx=x+side*5+(frame-1)*1.15f;DBox(W(fx,1.1f,z+3.5f),new Vector3(.95f,.24f,1.5f),enamel);DBox(W(fx,1.23f,z+3.5f),new Vector3(.8f,.018f,1.3f),dark);DBox(W(fx,1.25f,z+3.5f),new Vector3(.55f,.018f,.8f),paper,side*12);Rod(W(fx,1,z+4.1f),W(fx,2.7f,z+4.1f),.07f,rust);DBox(W(fx,2.65f,z+3.7f),new Vector3(.5f,.35f,.6f),dark);for(int neg=0;neg<3;neg++){float ny=3.4f+neg*1.2f;Frame("Suspended negative",fx,ny,z+3.5f,.8f,1,enamel);DBox(W(fx,ny,z+3.56f),new Vector3(.72f,.9f,.06f),dark);Rod(W(fx,ny-.25f,z+3.49f),W(fx,ny+.12f,z+3.49f),.22f,paper);Rod(W(fx,ny+.18f,z+3.49f),W(fx,ny+.33f,z+3.49f),.14f,paper);}Rod(W(fx,3,z+3.5f),W(fx,height-.3f,z+3.5f),.022f,brass);}}
        break;
    case 60:
        // Kind 60 winds a 25-step spiral. The angle advances 0.23 rad per step, the radius grows
        // 0.12 from 3 to 5.88, and the height rises 0.07. Each rail segment ends at the next
        // step's radius and height, so the segments join. Rails sit at radius ±0.6, ties span
        // ±0.85, and every fourth step (seven in all) hangs a dark rod to the ceiling.
        for(int i=0;i<25;i++){float ty=i*.23f,next=(i+1)*.23f,ringRadius=3+i*.12f,ringY=4.2f+i*.07f;for(int side=-1;side<=1;side+=2)Rod(W(x+Mathf.Cos(ty)*(ringRadius+side*.6f),ringY,z+Mathf.Sin(ty)*(ringRadius+side*.6f)),W(x+Mathf.Cos(next)*(ringRadius+.12f+side*.6f),ringY+.07f,z+Mathf.Sin(next)*(ringRadius+.12f+side*.6f)),.12f,brass);Rod(W(x+Mathf.Cos(ty)*(ringRadius-.85f),ringY-.1f,z+Mathf.Sin(ty)*(ringRadius-.85f)),W(x+Mathf.Cos(ty)*(ringRadius+.85f),ringY-.1f,z+Mathf.Sin(ty)*(ringRadius+.85f)),.2f,rust);if(i%4==0)Rod(W(x+Mathf.Cos(ty)*ringRadius,ringY,z+Mathf.Sin(ty)*ringRadius),W(x+Mathf.Cos(ty)*ringRadius,height-.2f,z+Mathf.Sin(ty)*ringRadius),.055f,dark);}
        for(int side=-1;side<=1;side+=2){InstrumentDesk(x+side*5,z-3.5f,"DISTANCE REMAINING: -1 KM");RivetedVessel(x+side*5,z+3.5f,2.5f,teal);}
        break;
    case 61:
        for(int side=-1;side<=1;side+=2){InstrumentDesk(x+side*5,z-3.5f,"OUTSTANDING: ONE LIFETIME");InstrumentDesk(x+side*5,z+3.5f,"INTEREST NEVER SLEEPS");}
        // Kind 61 builds three ledgers at radii 2.5, 3.7 and 4.9, each carrying four invoices at
        // 90° steps. Lines are parented to the ledger, not to the invoice. The third Animate
        // argument alternates 6 and -4 by ring parity.
        for(int ring=0;ring<3;ring++){float ringY=4.6f+ring*.75f;Ring(x,ringY,z,2.5f+ring*1.2f,brass,0);var ledger=new GameObject("Orbiting debt ledger");ledger.transform.SetParent(transform,false);ledger.transform.position=W(x,ringY,z);for(int card=0;card<4;card++){float angle=card*Mathf.PI/2,cardX=x+Mathf.Cos(angle)*(2.5f+ring*1.2f),cardZ=z+Mathf.Sin(angle)*(2.5f+ring*1.2f);var invoice=Box("Orbiting invoice",W(cardX,ringY,cardZ),new Vector3(.7f,.025f,1),paper,false);invoice.transform.SetParent(ledger.transform,true);for(int line=0;line<4;line++){var written=Box("Invoice line",W(cardX,ringY+.02f,cardZ-.3f+line*.16f),new Vector3(.48f,.014f,.026f),dark,false);written.transform.SetParent(ledger.transform,true);}}Animate(ledger,Vector3.up,ring%2==0?6:-4,0,ring);}
        Sculpture("Unpayable principal",PrimitiveType.Sphere,W(x,5.5f,z),Vector3.one*1.6f,amber);
        break;
    case 62:
        // The reserve number is 10 plus the sum of side and drawerSet, each of which is -1 or 1.
        // The four drawers therefore read 8, 10 twice, and 12.
        for(int side=-1;side<=1;side+=2)for(int drawerSet=-1;drawerSet<=1;drawerSet+=2){float drawerX=x+side*5,drawerZ=z+drawerSet*3.5f;DBox(W(drawerX,2.4f,drawerZ),new Vector3(2.4f,4.5f,1.6f),enamel);Frame("Sleeper pressure hatch",drawerX,2.4f,drawerZ-.87f,2.1f,4.1f,rust);DBox(W(drawerX,2.4f,drawerZ-.84f),new Vector3(1.8f,3.8f,.12f),dark);DBox(W(drawerX,2.2f,drawerZ-.94f),new Vector3(.85f,2.1f,.08f),fabric);Sculpture("Reserve passenger silhouette",PrimitiveType.Capsule,W(drawerX,2.75f,drawerZ-1),new Vector3(.42f,.7f,.12f),dark);for(int rung=0;rung<7;rung++)for(int handle=-1;handle<=1;handle+=2)DBox(W(drawerX+handle*.98f,.7f+rung*.54f,drawerZ-.99f),Vector3.one*.09f,brass);Dial(drawerX+.7f,3.7f,drawerZ-.96f,.18f);Rod(W(drawerX+1.3f,.4f,drawerZ),W(drawerX+1.3f,4.6f,drawerZ),.16f,rust);Label(string.Concat("RESERVE ",10+drawerSet+side)+" / ASLEEP SINCE 1977",W(drawerX,4.9f,drawerZ-.85f),0,1.2f,Color.white);}
        break;
    case 63:
        // Kind 63 numbers the forms with rail+1+(side+1)*2, so side -1 reads 01 to 03 and side 1
        // reads 05 to 07. ToString("00") pads each number to two digits.
        for(int side=-1;side<=1;side+=2){Bench(x+side*5,z+3.5f);for(int rail=0;rail<3;rail++){float rehearsal=x+side*5+(rail-1)*1.1f;Rod(W(rehearsal,.2f,z-3.5f),W(rehearsal,1.1f,z-3.5f),.22f,rust);Rod(W(rehearsal-.4f,1.05f,z-3.5f),W(rehearsal+.4f,1.05f,z-3.5f),.06f,brass);var rehearsed=Sculpture("Passenger rehearsal form",PrimitiveType.Capsule,W(rehearsal,1.75f,z+3.5f),new Vector3(.42f,.58f,.3f),fabric);var head=Sculpture("Unassigned face",PrimitiveType.Sphere,W(rehearsal,2.55f,z+3.5f),new Vector3(.35f,.48f,.32f),paper);for(int legSide=-1;legSide<=1;legSide+=2)Rod(W(rehearsal+legSide*.12f,.15f,z+3.35f),W(rehearsal+legSide*.12f,1.4f,z+3.35f),.08f,rust);DBox(W(rehearsal,1.75f,z+3.32f),new Vector3(.15f,.2f,.02f),paper);Label((rail+1+(side+1)*2).ToString("00"),W(rehearsal,3.3f,z+3.5f),0,2,Color.white);}}
        // The proscenium frame and its title sit above and behind both rows of forms.
        Frame("Rehearsal proscenium",x,5.5f,z+5,8,3,rust);Label("DEPARTURE REHEARSAL\nTAKE 1977 / NOBODY LEAVES",W(x,5.6f,z+4.8f),0,2.5f,Color.white);
        break;
}
}
/// <summary>
/// Builds the inspection point at X-5, 0.55 inside the room's -Z edge, around an authored intercom
/// placed at floor level.
/// </summary>
void BuildInspectionStation(StationPlan.Room room,int id){float stationX=room.X-5,frontZ=room.Z-room.Depth/2f+.55f;PlaceAuthoredDetail("intercom",W(stationX,0,frontZ),Quaternion.identity);
// AddButton must run before GetComponent<InteractTrigger>, which reads the trigger it adds. Both
// dictionaries use Add, so a repeated id throws. Labels are passed 180 as their angle. The ready
// label is stored so UpdateInspectionLabels can rewrite it.
var button=Box("Inspection request button "+id,W(stationX,1.09f,frontZ+.235f),new Vector3(.23f,.23f,.075f),rust,false);button.AddComponent<BoxCollider>();AddButton(button,id,"Begin inspection (12s hold) : [E]");inspectionControls.Add(id,button.GetComponent<InteractTrigger>());DBox(W(stationX,2.75f,frontZ+.15f),new Vector3(4.1f,.86f,.1f),dark);var directions=Label("INSPECTION / OPTIONAL\nPRESS BUTTON: 12 SECOND HOLD",W(stationX,2.75f,frontZ+.22f),180,1.25f,Color.white);directions.rectTransform.sizeDelta=new Vector2(4,.8f);var readyLabel=Label("ATTENDANT READY",W(stationX,.44f,frontZ+.22f),180,.85f,Color.white);readyLabel.rectTransform.sizeDelta=new Vector2(2.8f,.3f);inspectionLabels.Add(id,readyLabel);Label("TEMPORARY TRANSFER / AUTOMATIC RETURN\nFOR SURFACE: USE A VERIFIED EXIT",W(stationX,3.65f,frontZ+.22f),180,.85f,Color.white);}
/// <summary>
/// Runs at most every 0.25 s. A control is resetting while its inspectionReadyAt entry lies in the
/// future, and a missing entry counts as ready. The countdown rounds up, so 3.2 s left shows
/// "RESETTING / 4s". The detention text clamps at 0 once localRelease has passed.
/// </summary>
void UpdateInspectionLabels(){if(Time.time<nextInspectionLabel)return;nextInspectionLabel=Time.time+.25f;foreach(var pair in inspectionControls){bool resetting=inspectionReadyAt.TryGetValue(pair.Key,out float readyAt)&&readyAt>Time.time;pair.Value.interactable=!resetting;pair.Value.disabledHoverTip="Inspection resetting";inspectionLabels[pair.Key].text=resetting?"RESETTING / "+Mathf.CeilToInt(readyAt-Time.time)+"s":"ATTENDANT READY";}if(detentionCountdown!=null)detentionCountdown.text=localDetained?"AUTOMATIC RETURN IN "+Mathf.Max(0,Mathf.CeilToInt(localRelease-Time.time))+"s\nRETURN BELL AVAILABLE AFTER 5 SECONDS":"INSPECTION / AUTOMATIC RETURN IN 12s";}
}}
