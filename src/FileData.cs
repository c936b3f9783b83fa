using System;
using UnityEngine;

/// <summary>
/// A document's settings, saved beside it as "&lt;doc&gt;.json".
/// </summary>
[Serializable]
public class FileData
{
    public bool customBG;
    public float bgColorNumber;

    public string SaveToJson()
    {
        return JsonUtility.ToJson(this);
    }

    public static FileData LoadFromJson(string json)
    {
        return JsonUtility.FromJson<FileData>(json);
    }
}
