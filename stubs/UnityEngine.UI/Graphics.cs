// Stand-in for UnityEngine.UI, not it: the Graphic components that hold a colour and a picture.
namespace UnityEngine.UI {
public partial class Graphic : MonoBehaviour {
    public virtual Color color{get;set;}=Color.white;
    public virtual Material material{get;set;}
}
public partial class MaskableGraphic : Graphic {}
public partial class RawImage : MaskableGraphic {
    public Texture texture{get;set;}
    public Rect uvRect{get;set;}=new(0,0,1,1);
}
public partial class Image : MaskableGraphic {
    public Sprite sprite{get;set;}
}
}
