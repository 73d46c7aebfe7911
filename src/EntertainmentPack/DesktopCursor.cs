/*
 * Rasterizes a fixed arrow polygon: Inside uses an even-odd crossing test, and Pixel marks a point
 * fill when all four neighbours are inside, otherwise outline.
 */
namespace EntertainmentPack {
/// <summary>Compact arrow cursor shape defined by a polygon.</summary>
public static class DesktopCursor {
 public const int Width=24,Height=30;
 static readonly int[] X={1,1,7,12,16,11,21},Y={1,23,17,27,25,15,15};
 public static bool Inside(int x,int y){
  bool inside=false;for(int i=0,j=X.Length-1;i<X.Length;j=i++)
   if((Y[i]>y)!=(Y[j]>y)&&x<(float)(X[j]-X[i])*(y-Y[i])/(Y[j]-Y[i])+X[i])inside=!inside;
  return inside;
 }
 // 0 outside, 1 outline, 2 fill.
 public static int Pixel(int x,int y){
  if(!Inside(x,y))return 0;
  return Inside(x-1,y)&&Inside(x+1,y)&&Inside(x,y-1)&&Inside(x,y+1)?2:1;
 }
}
}
