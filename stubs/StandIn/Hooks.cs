// Stand-in for the generated On.* hook events (MMHOOK), not it: the list each hook event adds to and removes from.
namespace StandIn;

public static class Hooks {
    public static void Add<T>(ref T[] list,T hook) where T:System.Delegate{if(hook==null)return;var n=new T[list.Length+1];list.CopyTo(n,0);n[list.Length]=hook;list=n;}
    public static void Remove<T>(ref T[] list,T hook) where T:System.Delegate{int i=System.Array.LastIndexOf(list,hook);if(i<0)return;var n=new T[list.Length-1];System.Array.Copy(list,n,i);System.Array.Copy(list,i+1,n,i,list.Length-i-1);list=n;}
}
