using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;

[Serializable]
public class BaseData
{
    public void CloneValueFrom(BaseData data)
    {
        var fields = GetType().GetFields();
        foreach(var f in fields)
        {
            var sourceField = data.GetType().GetField(f.Name);
            f.SetValue(this, sourceField.GetValue(data));
        }
    }

    public string CheckSingleValue(int valueId)
    {
        string ret = "";
        var fields = GetType().GetFields();
        foreach (var f in fields)
        {
            var value = f.GetValue(this);
            if(f.FieldType == typeof(int))
            {

                if((int)value == valueId)
                {
                    ret += string.Format("{0}:{1} ", f.Name, value);
                    break;
                }
            }
        }
        return ret;
    }

    public virtual void PostProcess()
    {

    }

    public virtual void CombineData()
    {

    }

    public void MarkExternAsset(UnityEngine.Object obj)
    {
#if UNITY_EDITOR
        if(UnityEditor.EditorUtility.IsPersistent(obj))
        {
            SelectExternAsset(obj);
        }
#endif  
    }

#if UNITY_EDITOR
        public static List<UnityEditor.SceneSetup> lastSceneSetup = null;
#endif

    public void SelectExternAsset(UnityEngine.Object obj)
    {
#if UNITY_EDITOR
        Debug.LogError("请修改策划表后，重新转换表格");
        if(lastSceneSetup == null)
        {
            lastSceneSetup = new List<UnityEditor.SceneSetup>();
            lastSceneSetup.AddRange(UnityEditor.SceneManagement.EditorSceneManager.GetSceneManagerSetup());
            var assetPath = UnityEditor.AssetDatabase.GetAssetPath(obj);
            var ss = assetPath.Split('/');
            var path = "";
            
            path = string.Join("/", ss, 0, ss.Length - 3);
            path = path + "/Scenes/ErrorScene.unity";
            UnityEditor.SceneManagement.EditorSceneManager.OpenScene(path);
            UnityEditor.EditorApplication.isPlaying = false;
            UnityEditor.EditorApplication.delayCall += OpenLastScene;
        }
#endif
    }

#if UNITY_EDITOR
    public virtual void OpenLastScene()
    {  
        if(lastSceneSetup != null)
        {
            UnityEditor.SceneManagement.EditorSceneManager.RestoreSceneManagerSetup(lastSceneSetup.ToArray());
            lastSceneSetup = null;
        }
    }
#endif
}

[Serializable]
public class BaseDataObj
{
    public static Dictionary<string, string> extNameResTypeMap = new Dictionary<string, string>()
    {
        {
            ".txt", "TextAsset"
        },
        {
            ".png", "Texture2D"
        },
        {
            ".mat", "Material"
        },
        {
            ".prefab", "GameObject"
        },
        {
            ".wav", "AudioClip"
        },
        {
            ".ogg", "AudioClip"
        },
        {
            ".fbx", "GameObject"
        },
        {
            ".ttf", "Font"
        },
    };
}
