/// <summary>
/// Tagged object that exports and restores serialized data, with a level-loaded callback.
/// </summary>
public interface ISerializeLevelObject {

    string SerializationTag
    {
        get;
    }

    SerializationDataBase GetSerializationData();

    void SetSerializedData(SerializationDataBase data);

    void LoadSerializedData(ES2Reader reader);

    void OnLevelLoaded();
}
