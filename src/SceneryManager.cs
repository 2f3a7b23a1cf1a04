/*
 * Holds instances of a level's scenery prefabs, each attached to the ProCamera2D object, and
 * switches which one is shown by tag. InstantiateSceneryObjectsEvent builds the list from the
 * level info and shows the requested tag or the first entry. ActivateSceneryObjectEvent or a
 * direct ActivateScenery call swaps the shown entry, and ClearAllSceneriesEvent destroys every
 * instance. Tags requested while the list is still empty are queued in SceneryActivationRequests
 * and replayed once instantiation finishes.
 */
using System.Collections.Generic;
using UnityEngine;

public class SceneryManager : SystemHubBase
{
    //-----------------------------------------------------------------------
    #region Members

    public List<SceneryInfo> SceneryObjects;

    /// <summary>
    /// Index into SceneryObjects of the shown entry; -1 means none is shown, which stops
    /// ActivateScenery from calling DeactivateScenery.
    /// </summary>
    public int ActiveScenery = -1;

    private static SceneryManager singleton;

    public List<string> SceneryActivationRequests;

    #endregion
    //-----------------------------------------------------------------------
    #region Propperties

    public static SceneryManager Singleton
    {
        get { return singleton; }
        // Assigning a new instance destroys the previously stored SceneryManager component before
        // the reference is replaced.
        set
        {
            if (singleton != null)
                Destroy(singleton);
            singleton = value;
        }
    }

    #endregion
    //-----------------------------------------------------------------------
    #region Methods

    public override void Start()
    {
        base.Start();
        Singleton = this;
        // Starts empty; ActivateScenery appends tags here while SceneryObjects is null or empty.
        SceneryActivationRequests = new List<string>();
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        this.Subscribe<ClearAllSceneriesEvent>(OnClearSceneries);
        this.Subscribe<InstantiateSceneryObjectsEvent>(OnInstantiation);
        this.Subscribe<ActivateSceneryObjectEvent>(OnActivateScenery);
    }

    private void OnActivateScenery(EventContextBase context)
    {
        SceneryEventContext input = context as SceneryEventContext;

        ActivateScenery(input.ActiveSceneryTag);
    }

    private void OnInstantiation(EventContextBase context)
    {
        SceneryEventContext input = context as SceneryEventContext;
        transform.localPosition = Vector3.zero;

        for (int i = 0; i < input.LevelInfo.SceneryPrefabs.Length; i++)
        {            
            SceneryInfo cache = new SceneryInfo();
            cache.Tag = input.LevelInfo.SceneryPrefabs[i].Tag;            
            cache.SceneryObject = Instantiate(input.LevelInfo.SceneryPrefabs[i].SceneryObject);
            // Each instance is parented to the camera object, placed at its local origin so it
            // follows the camera, and starts hidden.
            cache.SceneryObject.transform.parent = Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.transform;
            cache.SceneryObject.transform.localPosition = Vector3.zero;
            cache.SceneryObject.SetActive(false);

            // Custom behaviours are gathered once here so that activation and deactivation can
            // notify them later.
            cache.CustomBehaviours = cache.SceneryObject.GetComponents<ISceneryBehaviour>();
            
            SceneryObjects.Add(cache);
        }

        //Searching for the requested scenery, falling back to the first one
        bool isDefault = true;
        for (int i = 0; i < SceneryObjects.Count; i++)
        {
            // Tags match case-insensitively, so "Forest" matches "forest". On this path only
            // SetActive is called; the custom behaviours get no OnActivateScenery call.
            if (string.Compare(SceneryObjects[i].Tag, input.ActiveSceneryTag, true) == 0)
            {
                SceneryObjects[i].SceneryObject.SetActive(true);
                ActiveScenery = i;
                isDefault = false;
                break;
            }                
        }

        // If no tag matched, entry 0 is shown, so the level info needs at least one scenery
        // prefab.
        if (isDefault)
        {
            SceneryObjects[0].SceneryObject.SetActive(true);
            ActiveScenery = 0;
        }

        //Activating Requested replacements
        for (int i = 0; i < SceneryActivationRequests.Count; i--, i++ )
        {
            // Queued tags go back through ActivateScenery, which now finds a non-empty list and
            // switches to them in queue order.
            ActivateScenery(SceneryActivationRequests[i]);
            SceneryActivationRequests.RemoveAt(i);
        }
    }

    private void OnClearSceneries(EventContextBase context)
    {
        for (int i = 0; i < SceneryObjects.Count; i++)
            Destroy(SceneryObjects[i].SceneryObject);

        SceneryObjects.Clear();
        ActiveScenery = -1;
    }

    public void ActivateScenery(string tag)
    {
        if (SceneryObjects == null || SceneryObjects.Count == 0)
        {
            SceneryActivationRequests.Add(tag);
            return;
        }
        // The exact, case-sensitive tag "default" selects entry 0 whatever its Tag field holds.
        if (tag == "default")
        {
            if (ActiveScenery >= 0)
                DeactivateScenery();

            ActiveScenery = 0;
            SceneryObjects[ActiveScenery].SceneryObject.SetActive(true);

            if (SceneryObjects[ActiveScenery].CustomBehaviours != null)
                for (int i = 0; i < SceneryObjects[ActiveScenery].CustomBehaviours.Length; i++)
                    SceneryObjects[ActiveScenery].CustomBehaviours[i].OnActivateScenery();
        }
        else
        {
            // A tag that matches no entry leaves the current scenery shown and unchanged.
            for (int i = 0; i < SceneryObjects.Count; i++)
            {
                if (string.Compare(SceneryObjects[i].Tag, tag, true) == 0)
                {
                    if (ActiveScenery >= 0)
                        DeactivateScenery();

                    ActiveScenery = i;
                    SceneryObjects[ActiveScenery].SceneryObject.SetActive(true);

                    if (SceneryObjects[ActiveScenery].CustomBehaviours != null)
                        for (int j = 0; j < SceneryObjects[ActiveScenery].CustomBehaviours.Length; j++)
                            SceneryObjects[ActiveScenery].CustomBehaviours[j].OnActivateScenery();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Calls OnDeactivateScenery on each custom behaviour of the entry at ActiveScenery and then
    /// hides it. ActiveScenery must be a valid index. The index is left as it is for the caller to
    /// overwrite.
    /// </summary>
    public void DeactivateScenery()
    {
        SceneryInfo activeScenery = SceneryObjects[ActiveScenery];
        if (activeScenery != null)
        {
            for (int i = 0; i < activeScenery.CustomBehaviours.Length; i++)            
                activeScenery.CustomBehaviours[i].OnDeactivateScenery();            
        }
        activeScenery.SceneryObject.SetActive(false);
    }

    #endregion
    //-----------------------------------------------------------------------
    #region SceneryInfo

    [System.Serializable]
    public class SceneryInfo
    {
        public string Tag;
        public GameObject SceneryObject;
        public ISceneryBehaviour[] CustomBehaviours;
    }

    #endregion
}
