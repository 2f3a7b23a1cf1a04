/*
 * Runs the memento details subscreen. EnableScreen requests the memento's audio through an event,
 * records whether it is readable, resets reading, updates the tips and reader, subscribes to
 * input, sets the picture by tag and shows the canvas. Confirm input toggles reading and
 * broadcasts the new state through OnReadingInput, which Start links to the reader component.
 * Vertical input is passed on to OnVerticalInput listeners. Input subscriptions exist only between
 * EnableScreen and DisableScreen.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using CanvasGroupExtension;

namespace GALDEVIO.UI.Memento
{
    public class DetailsSubscreenController : MyBehaviour
    {
        [Serializable]
        public class TagSpriteMapping
        {
            public string Tag;
            public Sprite Sprite;
        }

        #region editor fields
#pragma warning disable 649

        [SerializeField] private DetailsReaderComponent readersComponent;

        [SerializeField] private Image mementoImg;
        /// <summary>
        /// Pairs of tag and sprite. EnableScreen uses the first pair whose Tag equals the memento's
        /// tag.
        /// </summary>
        [SerializeField] private TagSpriteMapping[] tagSpriteMementoMapping;

#pragma warning restore 649
        #endregion

        #region actions
        public Action<bool> OnReadingInput;
        public Action<bool> IsReadableQuery;

        public Action<Localization.MementoTextResources.MementoTextResource> OnScreenEnabled;
        public Action<InputEventContext> OnVerticalInput;
        #endregion


        #region private fields
        private CanvasGroup currentCanvasGroup;

        [HideInInspector]
        public bool isReadable;

        private bool isReading;
        #endregion

        #region monoBehaviour callbacks
        public override void Awake()
        {
            base.Awake();
            currentCanvasGroup = gameObject.GetComponent<CanvasGroup>();
        }

        public override void Start()
        {
            base.Start();

            OnReadingInput += readersComponent.ToggleReading;
        }

        #endregion

        #region memento MyBehaviour
        private void subscribeEvents()
        {
            // Confirm is subscribed only for readable mementos. The checks prevent a second
            // subscription when EnableScreen runs again while the screen is open.
            if (!IsSubscribedToEvent<InputMementoConfirmEvent>() && isReadable == true)
            {
                Subscribe<InputMementoConfirmEvent>(onConfirm);
            }
            if (!IsSubscribedToEvent<InputMementoScreenVertical>())
            {
                Subscribe<InputMementoScreenVertical>(onVerticalInput);
            }
        }

        private void unsubscribeEvents()
        {
            if (IsSubscribedToEvent<InputMementoConfirmEvent>())
            {
                Unsubscribe<InputMementoConfirmEvent>(onConfirm);
            }
            if (IsSubscribedToEvent<InputMementoScreenVertical>())
            {
                Unsubscribe<InputMementoScreenVertical>(onVerticalInput);
            }
        }
        #endregion

        #region event handling
        private void onConfirm(EventContextBase context)
        {
            // Toggles, so successive confirm presses alternate between start and stop.
            isReading = !isReading;

            if (OnReadingInput != null)
            {
                OnReadingInput(isReading);
            }
        }

        private void onVerticalInput(EventContextBase context)
        {
            InputEventContext ctx = context as InputEventContext;
            if (OnVerticalInput != null)
            {
                OnVerticalInput(ctx);
            }
        }
        #endregion

        #region public methods
        public void EnableScreen(Localization.MementoTextResources.MementoTextResource textResource)
        {
            CollectibleAudioEventContext audioContext = new CollectibleAudioEventContext(this, textResource.MementoTag);
            // The clip is read from the context right after Notify returns, so the audio lookup
            // has to fill it during that call.
            Notify<RequestCollectibleAudioEvent>(audioContext);

            isReadable = audioContext.Clip != null;
            isReading = false;

            // Sends false, so the read tip shows and any earlier reading state is cleared.
            if (isReadable)
            {
                OnReadingInput(isReading);
            }
            // Sent in both cases, so an unreadable memento hides the read tips.
            IsReadableQuery(isReadable);
            readersComponent.SetClip(audioContext.Clip);

            subscribeEvents();

            mementoImg.sprite = tagSpriteMementoMapping.FirstOrDefault(m => m.Tag.Equals(textResource.MementoTag)).Sprite;

            if (OnScreenEnabled != null) {
                OnScreenEnabled(textResource);
            }

            currentCanvasGroup.Enable();
        }

        public void DisableScreen()
        {
            unsubscribeEvents();
            // Always sends false. The reader ignores it when no clip was set.
            OnReadingInput(false);

            currentCanvasGroup.Disable();
        }
        #endregion
    }
}
