using UnityEngine;
namespace GALDEVIO.Localization
{
    /// <summary>
    /// Notification event, triggered when a request for Character names has been issued by a script.
    /// </summary>
    public class OnCharacterNamesRequest : EventBase { }

    /// <summary>
    /// EventContext implementation <see cref="OnCharacterNamesRequest"/>, used to tranfer the actual string name of a Character.
    /// </summary>
    public class OnCharacterNamesRequestObject : EventContextBase
    {
        /// <summary>
        /// Left null by the constructor; a responder fills it with the character text resources.
        /// </summary>
        public CharactersTextResources CharactersTextRes;

        public OnCharacterNamesRequestObject(MyBehaviour eventSource) : base(eventSource)
        {
        }
    }
}
