/*
 * Declares concrete non-generic subclasses of the serializable dictionary so Unity can serialize
 * them as fields; the Color[] one wraps its values in a Storage subclass.
 */
using UnityEngine;

[System.Serializable]
public class StringStringDictionary : SerializableDictionary<string, string> { }

[System.Serializable]
public class ObjectColorDictionary : SerializableDictionary<Object, Color> { }

[System.Serializable]
public class ColorArrayStorage : SerializableDictionary.Storage<Color[]> { }

[System.Serializable]
public class StringColorArrayDictionary : SerializableDictionary<string, Color[], ColorArrayStorage> { }

[System.Serializable]
public class MyClass
{
    public int i;
    public string str;
}

[System.Serializable]
public class QuaternionMyClassDictionary : SerializableDictionary<Quaternion, MyClass> { }
