/*
 * Builds the station's procedural set dressing and its ambient soundtrack. Room, passage, dial and
 * authored-prop builders queue meshes per material through AddDetail, either directly or via DBox
 * and Rod. FlushDetails then merges each material's queue into one renderer parented to this
 * object. BuildDetailMaterials must run before any of this. It paints textures onto concrete,
 * tile, rust and dark, so those must already exist, and it sets the cube and cylinder meshes that
 * DBox and Rod use. Every generated texture and mesh is recorded so DisposeDetails can destroy
 * them. BuildAmbience starts a silent looping clip that UpdateAmbience fades in and out each
 * frame.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using GameNetcodeStuff;
using Unity.AI.Navigation;
using Unity.Netcode;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using DunGen;

namespace PlatformZero {
public sealed partial class Station : MonoBehaviour {
 const int CallboxBase = 300, ServiceStart = 8, ServiceStop = 9, ServiceChime = 10, PassageOpen = 11, PassageClose = 12, ReturnBell = 200, PassageDoorBase = 500;
 const int InspectionStart = 1, Ticket = 2, Blackout = 3, Train = 4, Return = 5, Watcher = 7;
 AudioSource ambience; Material enamel, brass, paper, fabric, hazard;
 /// <summary>
 /// detailPieces counts pieces queued by AddDetail. detailDraws counts the combined renderers that
 /// FlushDetails creates.
 /// </summary>
 Material floorTile; Mesh detailCube, detailCylinder; int detailPieces, detailDraws;
 Material[] photographs;
 Material masterpiece, gilding;
 int photographCount, masterpieceCount;
 TextMeshPro detentionCountdown; float nextInspectionLabel;
 AudioClip doorGrind; float nextDoorCheck;
 Mesh serviceArrow; double nextServiceChime, nextServiceLabel;
 int serviceChimeIndex;
 internal bool LootReported;
 StationPlan plan; System.Random events;
 Material concrete,tile,rust,dark,teal,amber,red,white;
 TMP_FontAsset font; Sprite hand; AudioClip chime,rumble,breath;
 TextMeshPro board;
 GameObject train; Vector3 trainFrom,trainTo;
 float nextEvent,blackoutUntil,boardUntil;
 bool ready,restored;
 bool localDetained; Vector3 localReturn; float localRelease;

 void BuildAmbience() {
  // Soundscape.Create must return SampleRate*Seconds mono samples for SetData to fill the clip.
  var clip=AudioClip.Create("Platform Zero - After the last service",Soundscape.SampleRate*Soundscape.Seconds,1,Soundscape.SampleRate,false);
  clip.SetData(Soundscape.Create(),0); clips.Add(clip);
  var obj=new GameObject("Station ambient soundtrack"); obj.transform.SetParent(transform,false);
  ambience=obj.AddComponent<AudioSource>(); ambience.clip=clip; ambience.loop=true; ambience.playOnAwake=false; ambience.spatialBlend=0;
  // Shares the music source's mixer group when one is available; otherwise the clip plays on the
  // default output.
  if(SoundManager.Instance!=null&&SoundManager.Instance.musicSource!=null)
   ambience.outputAudioMixerGroup=SoundManager.Instance.musicSource.outputAudioMixerGroup;
  // Starts playing at zero volume so UpdateAmbience only has to fade it. Priority 200 sits near
  // Unity's low-priority end, so this voice is among the first to be culled.
  ambience.volume=0; ambience.priority=200; ambience.Play();
 }

 /// <summary>
 /// Fades at 0.08 volume per second, so going from 0 to a setting of 0.5 takes about 6.25 seconds.
 /// The fade also runs down to silence whenever the local player dies, leaves the station or the
 /// ship phase begins.
 /// </summary>
 void UpdateAmbience() {
  if(ambience==null) return;
  var local=Local();
  bool on=local!=null&&!local.isPlayerDead&&InStation(local)&&StartOfRound.Instance!=null&&!StartOfRound.Instance.inShipPhase;
  float target=on?Plugin.Instance.AmbientVolume.Value:0f;
  // Inside the red room the target drops to 30%; for example, a setting of 0.5 becomes 0.15.
  if(on&&InRedRoom(local))target*=0.3f;
  ambience.volume=Mathf.MoveTowards(ambience.volume,target,Time.deltaTime*0.08f);
 }

 /// <summary>
 /// Side 0 is the +Z wall, 1 the −Z wall, 2 the +X wall and 3 the −X wall. For sides 0 and 1, along
 /// runs on X; for sides 2 and 3 it runs on Z. Inset moves the point inward from the wall face.
 /// </summary>
 Vector3 WallPoint(StationPlan.Room r,int side,float along,float height,float inset){
  if(side==0) return W(r.X+along,height,r.Z+r.Depth*0.5f-inset);
  if(side==1) return W(r.X+along,height,r.Z-r.Depth*0.5f+inset);
  if(side==2) return W(r.X+r.Width*0.5f-inset,height,r.Z+along);
  return W(r.X-r.Width*0.5f+inset,height,r.Z+along);
 }

 bool WallOpen(StationPlan.Room r,int side){
  // Converts the side into a neighbouring-cell offset that uses the same numbering as WallPoint.
  int dx=side==3?-1:side==2?1:0, dz=side==1?-1:side==0?1:0;
  int index=Array.IndexOf(plan.Rooms,r);
  for(int i=0;i<plan.Rooms.Length;i++)
   if(plan.Rooms[i].CellX==r.CellX+dx&&plan.Rooms[i].CellZ==r.CellZ+dz&&plan.Connected(index,i))return true;
  return false;
 }

 /// <summary>
 /// Dresses every wall, the ceiling and the floor of one room. It does not flush, so its pieces
 /// stay queued until the next FlushDetails call.
 /// </summary>
 void DetailRoom(StationPlan.Room r,int index){
  for(int side=0;side<4;side++){
   float length=side<2?r.Width:r.Depth, rotation=side<2?0:90f;
   bool open=WallOpen(r,side);
   // Panels are placed every 3 m. For a 12 m wall, u takes the values −4.5, −1.5, 1.5 and 4.5, and
   // stops before 5.
   for(float u=-length/2+1.5f;u<length/2-1f;u+=3f){
    // On an open wall, panels with |u| < 3.5 are skipped to leave the doorway clear; in the 12 m
    // example that removes −1.5 and 1.5.
    if(open&&Math.Abs(u)<3.5f)continue;
    // On side 1, panels with u between −7.6 and −2.4 are also skipped; in the 12 m example that
    // removes −4.5.
    if(side==1&&Math.Abs(u+5f)<2.6f)continue;
    DBox(WallPoint(r,side,u,.85f,.28f),new Vector3(2.86f,1.7f,.12f),enamel,rotation);
    DBox(WallPoint(r,side,u,1.76f,.37f),new Vector3(2.95f,.09f,.12f),brass,rotation);
    DBox(WallPoint(r,side,u,.12f,.39f),new Vector3(2.95f,.24f,.16f),dark,rotation);
    DBox(WallPoint(r,side,u-1.43f,2.5f,.3f),new Vector3(.13f,4.9f,.19f),rust,rotation);
    for(int e=-1;e<=1;e+=2)DBox(WallPoint(r,side,u+e*1.28f,1.55f,.36f),new Vector3(.065f,.065f,.05f),brass,rotation);
    // A grille is added over roughly every third panel, depending on the panel position and the
    // room Variant. For example, u = −4.5 on a 12 m wall gives (int)7.5 = 7; with Variant 2, 9 % 3
    // == 0, so that panel gets a grille.
    if(((int)(u+length)+r.Variant)%3==0){
     DBox(WallPoint(r,side,u,3.15f,.27f),new Vector3(1.4f,.85f,.13f),dark,rotation);
     for(int s=0;s<6;s++)DBox(WallPoint(r,side,u,2.85f+s*.12f,.36f),new Vector3(1.32f,.055f,.06f),rust,rotation);
    }
   }
   // A continuous band runs the wall's length just under the ceiling, drawn whether or not the
   // wall is open.
   DBox(WallPoint(r,side,0,r.Height-.5f,.35f),new Vector3(length-.8f,.32f,.36f),rust,rotation);
   // Open walls get a door frame: posts at ±2.14, a lintel at 3.68 m and a hazard strip on the
   // floor.
   if(open)for(int e=-1;e<=1;e+=2)DBox(WallPoint(r,side,e*2.14f,1.85f,.32f),new Vector3(.24f,3.7f,.28f),enamel,rotation);
   if(open)DBox(WallPoint(r,side,0,3.68f,.32f),new Vector3(4.5f,.28f,.3f),enamel,rotation);
   if(open)DBox(WallPoint(r,side,0,.035f,.48f),new Vector3(3.9f,.045f,.55f),hazard,rotation);
  }
  // Three cross beams sit at the room centre and at ±28% of its depth.
  for(int m=-1;m<=1;m++){float z=r.Z+m*r.Depth*.28f;DBox(W(r.X,r.Height-.8f,z),new Vector3(r.Width-.6f,.36f,.18f),dark);DBox(W(r.X,r.Height-.99f,z),new Vector3(r.Width-.6f,.08f,.55f),rust);}
  for(int n=-1;n<=1;n+=2)DBox(W(r.X+n*.55f,r.Height-1.35f,r.Z),new Vector3(.08f,.16f,r.Depth-.8f),rust);
  for(float z=-r.Depth/2+1;z<r.Depth/2;z+=1.5f)DBox(W(r.X,r.Height-1.4f,r.Z+z),new Vector3(1.1f,.05f,.08f),dark);
  for(int y=0;y<3;y++)Rod(W(r.X-.32f+y*.32f,r.Height-1.31f,r.Z-r.Depth/2+.5f),W(r.X-.32f+y*.32f,r.Height-1.31f,r.Z+r.Depth/2-.5f),.07f,y==1?rust:dark);
  // Two floor channels run 3 m in from each X side, with slats every 0.65 m, and stop 3 m short of
  // each end.
  for(int side=-1;side<=1;side+=2){float x=r.X+side*(r.Width/2-3);DBox(W(x,.018f,r.Z),new Vector3(.48f,.022f,r.Depth-6),dark);for(float z=-r.Depth/2+3;z<r.Depth/2-3;z+=.65f)DBox(W(x,.035f,r.Z+z),new Vector3(.46f,.015f,.055f),rust);}
  DetailWallBay(r,index);DetailFurniture(r);
  // Litter placement is drawn from a stream keyed by Seed and the room index.
  var random=StationPlan.CreateRandom(Seed,(uint)(0x44455400+index));
  // Seven scraps alternate between the two sides, within ±4 m of the room centre in Z. Every third
  // scrap uses rust and the rest use paper, each with a yaw from 0 to 179°.
  for(int s=0;s<7;s++){float x=r.X+(s%2==0?-1:1)*(r.Width/2-3.5f),z=r.Z-4+(float)random.NextDouble()*8;
   DBox(W(x,.06f,z),new Vector3(.2f+(float)random.NextDouble()*.2f,.025f,.3f),s%3==0?rust:paper,random.Next(180));}
 }

 /// <summary>
 /// horizontal means the passage runs along X, so every piece is turned 90°. Unlike DetailRoom,
 /// this method flushes its own pieces at the end.
 /// </summary>
 void DetailPassage(float x,float z,float length,bool horizontal,StationPlan.Link link){
  for(int side=-1;side<=1;side+=2)
  {
   // The wall panels sit 0.26 m inside each edge of the link's width.
   var p=W(x+(horizontal?0:side*(link.Width/2-.26f)),1,z+(horizontal?side*(link.Width/2-.26f):0));
   DBox(p,new Vector3(.12f,1.8f,length),enamel,horizontal?90:0);
   DBox(p+Vector3.up*.97f,new Vector3(.2f,.08f,length),brass,horizontal?90:0);
   var a=W(x+(horizontal?-length/2:side*(link.Width/2-.4f)),3.5f,z+(horizontal?side*(link.Width/2-.4f):-length/2));
   var b=a+(horizontal?Vector3.right:Vector3.forward)*length;
   Rod(a,b,.17f,rust);
  }
  // Overhead frames repeat every 2.7 m, each made of a cross beam with a post on either side.
  for(float u=-length/2+.5f;u<length/2;u+=2.7f)
  {
   float px=x+(horizontal?u:0),pz=z+(horizontal?0:u);
   DBox(W(px,4.35f,pz),new Vector3(link.Width,.16f,.24f),enamel,horizontal?90:0);
   for(int side=-1;side<=1;side+=2)
    DBox(W(px+(horizontal?0:side*(link.Width/2-.28f)),2.15f,pz+(horizontal?side*(link.Width/2-.28f):0)),new Vector3(.18f,4.3f,.22f),rust,horizontal?90:0);
  }
  FlushDetails("Passage structural details");
 }

 /// <summary>
 /// Meshes are cached by name, so each embedded resource is parsed once.
 /// </summary>
 Mesh[] LoadProp(string name) {
  Mesh[] values;
  if(authoredProps.TryGetValue(name,out values)) return values;
  using(Stream stream=Assembly.GetExecutingAssembly().GetManifestResourceStream("PlatformZero.Art."+name+".p0mesh"))
  {
   if(stream==null) throw new InvalidOperationException("Missing authored prop: "+name);
   using(var reader=new BinaryReader(stream))
   {
    // The header must hold the expected tag and a part count of 5; the parts then follow in order.
    if(reader.ReadInt32()!=0x50304D31||reader.ReadInt32()!=5)throw new InvalidDataException("Invalid prop header");
    values=new Mesh[5];
    for(int j=0;j<5;j++){
     int part=reader.ReadInt32(),count=reader.ReadInt32();
     // Vertex counts must be multiples of 3 and no more than 60000. A count of 0 leaves that
     // part's entry null, and AuthoredRoomProps skips null entries.
     if(part!=j||count<0||count>60000||count%3!=0)throw new InvalidDataException("Invalid prop mesh");
     if(count==0)continue;
     var vertices=new Vector3[count];
     var normals=new Vector3[count];
     var uvs=new Vector2[count];
     int[] triangles=new int[count];
     for(int i=0;i<count;i++){
      vertices[i]=new Vector3(reader.ReadSingle(),reader.ReadSingle(),reader.ReadSingle());
      normals[i]=new Vector3(reader.ReadSingle(),reader.ReadSingle(),reader.ReadSingle());
      uvs[i]=new Vector2(reader.ReadSingle(),reader.ReadSingle());
      // The data is a plain triangle list with no shared vertices, so each vertex is its own
      // index.
      triangles[i]=i;
     }
     var mesh=new Mesh();mesh.name="P0 Blender "+name+" "+j;mesh.vertices=vertices;mesh.normals=normals;mesh.uv=uvs;mesh.triangles=triangles;mesh.RecalculateBounds();values[j]=mesh;detailMeshes.Add(mesh);
    }
   }
  }
  // The result is cached only after all five parts parse without error, so a throw leaves nothing
  // cached.
  authoredProps.Add(name,values);return values;
 }

 /// <summary>
 /// The prop is chosen by a substring in the room kind name, and the first matching group wins. A
 /// name containing both SIGNAL and PLATFORM therefore gets a cabinet.
 /// </summary>
 void AuthoredRoomProps(StationPlan.Room room,int index){
  var kind=StationPlan.Names[room.Kind];
  Vector3 p;Quaternion q;string name=null;
  if(kind.Contains("LUGGAGE")||kind.Contains("ARCHIVE")||kind.Contains("CUSTOMS"))name="trolley";
  else if(kind.Contains("GENERATOR")||kind.Contains("SIGNAL")||kind.Contains("SERVER")||kind.Contains("ENGINE"))name="cabinet";
  else if(kind.Contains("PLATFORM")||kind.Contains("CANTEEN")||kind.Contains("DEPARTURE")||kind.Contains("TRANSIT"))name="bench";
  if(name==null)return;
  float y=name=="cabinet"?1.1f:0;
  // Props sit against the −X wall, 4.2 m in from the +Z end; cabinets are raised 1.1 m.
  p=W(room.X-room.Width*.5f+(name=="cabinet"?.38f:name=="trolley"?1.2f:.9f),y,room.Z+room.Depth*.5f-4.2f);
  q=Quaternion.Euler(0,-90,0);
  // Mesh part j is drawn with materials[j]; the five entries match the five parts LoadProp reads.
  var materials=new[]{enamel,rust,dark,brass,paper};
  var meshes=LoadProp(name);
  for(int propIndex=0;propIndex<meshes.Length;propIndex++)
   if(meshes[propIndex]!=null)
    AddDetail(meshes[propIndex],p,Vector3.one,q,materials[propIndex]);
  // A separate box collider is needed because the merged detail renderers that FlushDetails
  // creates carry no colliders.
  var obj=new GameObject("Authored "+name+" collision");
  obj.transform.SetParent(transform,false);obj.transform.position=p;obj.transform.rotation=q;obj.layer=LayerMask.NameToLayer("Room");
  var collider=obj.AddComponent<BoxCollider>();
  collider.center=new Vector3(0,name=="bench"?.5f:name=="trolley"?.65f:.85f,0);
  collider.size=name=="bench"?new Vector3(2.6f,1.05f,.85f):name=="trolley"?new Vector3(1.15f,1.3f,1.8f):new Vector3(.85f,1.5f,.45f);
 }

 void BuildDetailMaterials()
 {
  // Style 0 is concrete, 1 tile, 2 rusted metal, 3 paper, 4 fabric weave, 5 hazard stripes and 6
  // terrazzo.
  PaintSurface(concrete,0);PaintSurface(tile,1);PaintSurface(rust,2);PaintSurface(dark,2);
  enamel=Mat("Worn transit enamel",new Color(.18f,.32f,.29f),0);PaintSurface(enamel,2);
  brass=Mat("Tarnished brass",new Color(.48f,.35f,.18f),0);PaintSurface(brass,2);brass.SetFloat("_Metallic",.65f);
  paper=Mat("Aged paper",new Color(.68f,.61f,.43f),0);PaintSurface(paper,3);
  fabric=Mat("Seat upholstery",new Color(.2f,.27f,.23f),0);PaintSurface(fabric,4);
  hazard=Mat("Scuffed hazard paint",Color.white,0);PaintSurface(hazard,5);
  floorTile=Mat("Station terrazzo",new Color(.39f,.41f,.36f),0);PaintSurface(floorTile,6);
  // The primitive's sharedMesh is kept for later use while the temporary GameObject is destroyed.
  var primitive=GameObject.CreatePrimitive(PrimitiveType.Cube);detailCube=primitive.GetComponent<MeshFilter>().sharedMesh;primitive.SetActive(false);Destroy(primitive);
  primitive=GameObject.CreatePrimitive(PrimitiveType.Cylinder);detailCylinder=primitive.GetComponent<MeshFilter>().sharedMesh;primitive.SetActive(false);Destroy(primitive);
 }
 /// <summary>
 /// The texture is deterministic for each style, with a seed of 1977 + style × 53.
 /// </summary>
 void PaintSurface(Material material,int style){
  var color=new Color32[256*256];var rough=new Color32[color.Length];
  var random=new System.Random(1977+style*53);
  for(int y=0;y<256;y++)for(int x=0;x<256;x++){
   float noise=(float)random.NextDouble(),warm=Mathf.PerlinNoise(x/37f+style*7,y/42f),shade=.65f+warm*.35f+(noise-.5f)*.18f;
   Color value=new Color(shade,shade*.98f,shade*.94f);
   // Tiles use 2-pixel dark grout lines with a 1-pixel light edge. Style 1 uses 64-pixel tiles in
   // 32-row courses, with every other course shifted 32 pixels. Style 6 uses 128-pixel squares
   // with no shift, plus random dark flecks.
   if(style==1||style==6){int period=style==1?64:128,block=style==1?32:128,offset=(x+(y/block%2)*(style==1?32:0))%period,other=y%block;
    if(offset<2||other<2)value=new Color(.16f,.18f,.17f);else if(offset==2||other==2)value=Color.white*.94f;else value*=.86f+.14f*Mathf.PerlinNoise(x/period*13,y/block*11);if(style==6&&noise>.93f)value*=.52f;}
   // Rust patches appear where the Perlin value is low, and faint dark seams are added every 61
   // columns.
   if(style==2){if(warm<.34f&&noise>.35f)value=new Color(.36f,.23f,.13f);if(x%61<1&&noise>.7f)value*=.42f;}
   if(style==3)value*=.82f+noise*.18f;if(style==4)value*=(x+y)%3==0?.55f:.94f;
   // Amber and near-black bands alternate every 32 pixels along x + y, producing diagonal stripes.
   if(style==5)value=((x+y)/32%2==0?new Color(.82f,.57f,.13f):new Color(.06f,.065f,.055f))*shade;
   // Darkens a wavy line near column 128 to draw a crack.
   if(style==0&&Math.Abs(x-128-Math.Sin(y*.053)*11)<1)value*=.35f;
   color[y*256+x]=value;
   // Follows the HDRP mask layout: R is metallic (set only for rust), G is full occlusion, B is
   // empty and A is smoothness with some noise.
   float gloss=style==2?.32f:style==1?.42f:.12f;rough[y*256+x]=new Color32((byte)(style==2?90:0),255,0,(byte)(gloss*255*(.7f+noise*.3f)));}
  // Apply(true, true) builds mipmaps and then drops the CPU copy of the pixels.
  var albedo=new Texture2D(256,256,TextureFormat.RGBA32,true);albedo.name="P0 original surface "+style;albedo.wrapMode=TextureWrapMode.Repeat;albedo.filterMode=FilterMode.Trilinear;albedo.anisoLevel=4;albedo.SetPixels32(color);albedo.Apply(true,true);
  detailTextures.Add(albedo);
  // The final true marks the texture as linear so the mask values skip sRGB conversion.
  var mask=new Texture2D(256,256,TextureFormat.RGBA32,true,true);mask.name="P0 roughness "+style;mask.wrapMode=TextureWrapMode.Repeat;mask.SetPixels32(rough);mask.Apply(true,true);
  detailTextures.Add(mask);
  material.SetTexture("_BaseColorMap",albedo);material.SetTexture("_MaskMap",mask);material.EnableKeyword("_MASKMAP");
  // The alpha smoothness is remapped into the range 0.05 to 0.55.
  material.SetFloat("_SmoothnessRemapMin",.05f);material.SetFloat("_SmoothnessRemapMax",.55f);
 }

 /// <summary>
 /// One copy of the cube is made per distinct size, with UVs rewritten so the texture keeps its
 /// world scale at any box size.
 /// </summary>
 Mesh SurfaceMesh(Vector3 size){
  if(surfaceMeshes.TryGetValue(size,out var existing))return existing;
  var mesh=Instantiate(detailCube);mesh.name="P0 metre-scaled surface";var v=mesh.vertices;var n=mesh.normals;var u=mesh.uv;
  // Each face is projected onto the two axes it spans, in metres, and then halved so the texture
  // repeats every 2 m. For example, the front of a 2.86 × 1.7 box gets UVs of about 0–1.43 by
  // 0–0.85.
  for(int i=0;i<u.Length;i++){var p=Vector3.Scale(v[i]+Vector3.one*.5f,size);var nn=n[i];u[i]=Mathf.Abs(nn.y)>.5f?new Vector2(p.x,p.z):Mathf.Abs(nn.x)>.5f?new Vector2(p.z,p.y):new Vector2(p.x,p.y);u[i]*=.5f;}
  mesh.uv=u;surfaceMeshes[size]=mesh;detailMeshes.Add(mesh);return mesh;
 }
 void ApplySurfaceUV(GameObject obj,Vector3 size,Material material){if(detailCube!=null&&material.GetTexture("_BaseColorMap")!=null)obj.GetComponent<MeshFilter>().sharedMesh=SurfaceMesh(size);}
 void DBox(Vector3 pos,Vector3 size,Material material,float yaw=0)
 {
  // The mesh is still a unit cube; the size is applied again by the transform, while the baked UVs
  // match that size.
  AddDetail(SurfaceMesh(size),pos,size,Quaternion.Euler(0,yaw,0),material);
 }
 void Rod(Vector3 a,Vector3 b,float diameter,Material material)
 {
  Vector3 axis=b-a;if(axis.sqrMagnitude<.00001f)return;
  // Unity's cylinder is 2 units tall and 1 wide, so the Y scale is half the rod's length and X and
  // Z equal the diameter.
  AddDetail(detailCylinder,(a+b)*.5f,new Vector3(diameter,axis.magnitude*.5f,diameter),Quaternion.FromToRotation(Vector3.up,axis),material);
 }
 void AddDetail(Mesh mesh,Vector3 pos,Vector3 size,Quaternion rotation,Material material)
 {List<CombineInstance> batch;if(!detailBatches.TryGetValue(material,out batch)){batch=new List<CombineInstance>();detailBatches[material]=batch;}
  // Transforms are stored relative to Origin because FlushDetails places each merged object at
  // Origin.
  batch.Add(new CombineInstance{mesh=mesh,transform=Matrix4x4.TRS(pos-Origin,rotation,size)});detailPieces++;
 }
 void FlushDetails(string name)
 {
  foreach(var item in detailBatches)
  {
   if(item.Value.Count==0)continue;
   // A 32-bit index format lets the merged mesh exceed 65535 vertices.
   var mesh=new Mesh();mesh.name="P0 "+name;mesh.indexFormat=IndexFormat.UInt32;mesh.CombineMeshes(item.Value.ToArray(),true,true);mesh.RecalculateBounds();detailMeshes.Add(mesh);
   var obj=new GameObject(name);obj.transform.SetParent(transform,false);obj.transform.position=Origin;
   obj.AddComponent<MeshFilter>().sharedMesh=mesh;
   var r=obj.AddComponent<MeshRenderer>();r.sharedMaterial=item.Key;r.shadowCastingMode=ShadowCastingMode.Off;
   // The list is emptied but its key is kept, which is why empty batches are skipped above.
   detailDraws++;item.Value.Clear();
  }
 }
 void DisposeDetails(){
  foreach(var texture in detailTextures)if(texture!=null)Destroy(texture);
  foreach(var mesh in detailMeshes)if(mesh!=null)Destroy(mesh);
 }
 /// <summary>
 /// Builds a clock face facing −Z from a brass rim, a paper face, eight ticks at 45° intervals and
 /// a red hand. The hand runs from the centre to (0.35r, 0.45r).
 /// </summary>
 void Dial(float x,float y,float z,float radius){
  Rod(W(x,y,z+.06f),W(x,y,z-.02f),radius*2,brass);Rod(W(x,y,z-.03f),W(x,y,z-.05f),radius*1.7f,paper);
  for(int i=0;i<8;i++){float angle=i*Mathf.PI/4;DBox(W(x+Mathf.Sin(angle)*radius*.68f,y+Mathf.Cos(angle)*radius*.68f,z-.07f),new Vector3(.024f,.04f,.018f),dark);}
  Rod(W(x,y,z-.085f),W(x+radius*.35f,y+radius*.45f,z-.085f),.018f,red);
 }
}
}
