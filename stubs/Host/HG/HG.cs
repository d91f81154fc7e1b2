// Stand-in for the game's HG library (not the real one): blendable camera values, serialized fields, the opt-in attribute.
using System;

namespace HG
{
    // A camera parameter value; the game blends these, the stand-in only keeps the value.
    public struct BlendableFloat
    {
        public float value;
        public float alpha;

        public static implicit operator BlendableFloat(float value)
        {
            return new BlendableFloat { value = value, alpha = 1f };
        }
    }

    public struct BlendableVector3
    {
        public UnityEngine.Vector3 value;
        public float alpha;

        public static implicit operator BlendableVector3(UnityEngine.Vector3 value)
        {
            return new BlendableVector3 { value = value, alpha = 1f };
        }
    }
}

namespace HG.GeneralSerializer
{
    [Serializable]
    public struct SerializedValue
    {
        public UnityEngine.Object objectValue;
        public string stringValue;
    }

    [Serializable]
    public struct SerializedField
    {
        public string fieldName;
        public SerializedValue fieldValue;
    }

    [Serializable]
    public class SerializedFieldCollection
    {
        public SerializedField[] serializedFields = Array.Empty<SerializedField>();
    }
}

namespace HG.Reflection
{
    public class SearchableAttribute : Attribute
    {
        // Marks an assembly whose attributes (console commands, achievements...) the game scans.
        [AttributeUsage(AttributeTargets.Assembly)]
        public class OptInAttribute : Attribute
        {
        }
    }
}
