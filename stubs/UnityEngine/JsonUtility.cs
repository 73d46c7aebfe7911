// Stand-in for UnityEngine, not UnityEngine: JsonUtility.FromJson, a small JSON parser mapped onto serialized fields like Unity's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine {
public static partial class JsonUtility {
    public static T FromJson<T>(string json)=>(T)FromJson(json,typeof(T));
    public static object FromJson(string json,Type type){
        if(string.IsNullOrEmpty(json))return null;
        int i=0;var v=Parse(json,ref i);Skip(json,ref i);if(i<json.Length)throw new ArgumentException("JSON parse error: trailing text.");
        if(!(v is Dictionary<string,object>))throw new ArgumentException("JSON must represent an object type.");
        return Map(v,type,null);
    }
    // Public or [SerializeField] instance fields, not [NonSerialized]; absent keys keep the constructor's values.
    static object Map(object v,Type t,object existing){
        if(v==null)return t.IsValueType?Activator.CreateInstance(t):t==typeof(string)?"":null;
        if(t==typeof(string))return v as string??Convert.ToString(v,CultureInfo.InvariantCulture);
        if(t==typeof(bool))return v is bool b?b:Convert.ToDouble(v,CultureInfo.InvariantCulture)!=0;
        if(t.IsEnum)return Enum.ToObject(t,Convert.ToInt64(Num(v)));
        if(t.IsPrimitive)return t==typeof(float)||t==typeof(double)?Convert.ChangeType(Num(v),t,CultureInfo.InvariantCulture):Convert.ChangeType(Math.Truncate(Num(v)),t,CultureInfo.InvariantCulture);
        if(t.IsArray){var l=(List<object>)v;var a=Array.CreateInstance(t.GetElementType(),l.Count);for(int i=0;i<l.Count;i++)a.SetValue(Map(l[i],t.GetElementType(),null),i);return a;}
        if(t.IsGenericType&&t.GetGenericTypeDefinition()==typeof(List<>)){var e=t.GetGenericArguments()[0];var n=(IList)Activator.CreateInstance(t);foreach(var x in (List<object>)v)n.Add(Map(x,e,null));return n;}
        // Any class type is filled in this stub; Unity fills a nested custom class only when it
        // carries [Serializable].
        var o=existing??Activator.CreateInstance(t,true);var d=(Dictionary<string,object>)v;
        for(var bt=t;bt!=null&&bt!=typeof(object);bt=bt.BaseType)
            foreach(var f in bt.GetFields(BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.DeclaredOnly))
                if((f.IsPublic||f.IsDefined(typeof(SerializeField),true))&&!f.IsNotSerialized&&!f.IsInitOnly&&d.TryGetValue(f.Name,out var fv))f.SetValue(o,Map(fv,f.FieldType,null));
        return o;
    }
    static double Num(object v)=>v is double d?d:v is bool b?(b?1:0):double.Parse((string)v,CultureInfo.InvariantCulture);
    static void Skip(string s,ref int i){while(i<s.Length&&char.IsWhiteSpace(s[i]))i++;}
    static ArgumentException Bad(int i)=>new($"JSON parse error at {i}.");
    static object Parse(string s,ref int i){
        Skip(s,ref i);if(i>=s.Length)throw Bad(i);
        switch(s[i]){
            case '{':{var d=new Dictionary<string,object>();i++;Skip(s,ref i);if(i<s.Length&&s[i]=='}'){i++;return d;}
                for(;;){Skip(s,ref i);if(i>=s.Length||s[i]!='"')throw Bad(i);var k=Str(s,ref i);Skip(s,ref i);if(i>=s.Length||s[i++]!=':')throw Bad(i);d[k]=Parse(s,ref i);Skip(s,ref i);
                    if(i<s.Length&&s[i]==','){i++;continue;}if(i<s.Length&&s[i]=='}'){i++;return d;}throw Bad(i);}}
            case '[':{var l=new List<object>();i++;Skip(s,ref i);if(i<s.Length&&s[i]==']'){i++;return l;}
                for(;;){l.Add(Parse(s,ref i));Skip(s,ref i);if(i<s.Length&&s[i]==','){i++;continue;}if(i<s.Length&&s[i]==']'){i++;return l;}throw Bad(i);}}
            case '"':return Str(s,ref i);
        }
        foreach(var (w,v) in new (string,object)[]{("true",true),("false",false),("null",null)})if(string.CompareOrdinal(s,i,w,0,w.Length)==0){i+=w.Length;return v;}
        int st=i;while(i<s.Length&&"+-0123456789.eE".IndexOf(s[i])>=0)i++;
        if(i==st||!double.TryParse(s.Substring(st,i-st),NumberStyles.Float,CultureInfo.InvariantCulture,out var n))throw Bad(st);
        return n;
    }
    static string Str(string s,ref int i){
        var b=new StringBuilder();i++;
        while(i<s.Length&&s[i]!='"'){
            char c=s[i++];if(c!='\\'){b.Append(c);continue;}
            if(i>=s.Length)throw Bad(i);c=s[i++];
            switch(c){case 'n':b.Append('\n');break;case 't':b.Append('\t');break;case 'r':b.Append('\r');break;case 'b':b.Append('\b');break;case 'f':b.Append('\f');break;
                case 'u':if(i+4>s.Length)throw Bad(i);b.Append((char)Convert.ToInt32(s.Substring(i,4),16));i+=4;break;default:b.Append(c);break;}
        }
        if(i>=s.Length)throw Bad(i);i++;return b.ToString();
    }
}
}
