/*
 * Shares the main camera's blur among UI users through a queue in which the first entry owns the
 * BlurringToken and later requesters wait. RequestToken returns the token to the current owner, or
 * to the first caller when the queue is empty. Any other caller is queued once and gets null. When
 * the owner releases, the next user is told to reapply its blur value, or the blur is switched off
 * when nobody is left.
 */
using Colorful;
using System.Collections.Generic;
using UnityEngine;

namespace GALDEVIO
{
    namespace UI
    {
        public class BlurTokenController : MonoBehaviour
        {
            private LinkedList<IBlurTokenUser> blurTokenRequests;
            private BlurringToken blurringToken;

            #region UnityLifeCycle
            private void Awake()
            {
                blurTokenRequests = new LinkedList<IBlurTokenUser>();
                // Requires Camera.main to carry a BilateralGaussianBlur when this component wakes;
                // the single token wraps it for all users.
                BilateralGaussianBlur blur = Camera.main.gameObject.GetComponent<BilateralGaussianBlur>();
                blurringToken = new BlurringToken(blur, this);
            }
            #endregion

            #region TokenController
            public bool IsCurrentTokenOwner(IBlurTokenUser tokenUser)
            {
                return blurTokenRequests.First != null && blurTokenRequests.First.Value.Equals(tokenUser);
            }

            public BlurringToken RequestToken(IBlurTokenUser tokenUser)
            {
                if (blurTokenRequests.Count == 0)
                {
                    blurTokenRequests.AddFirst(tokenUser);
                    return blurringToken;
                }
                else if (IsCurrentTokenOwner(tokenUser))
                {
                    return blurringToken;
                }
                else
                {
                    if (!blurTokenRequests.Contains(tokenUser))
                    {
                        blurTokenRequests.AddLast(tokenUser);
                    }

                    return null;
                }
            }

            /// <summary>
            /// A user queued behind the owner is dropped without touching the blur; a user absent
            /// from a non-empty queue changes nothing.
            /// </summary>
            public void ReleaseToken(IBlurTokenUser tokenUser)
            {
                if (IsCurrentTokenOwner(tokenUser))
                {
                    blurTokenRequests.RemoveFirst();
                    if (blurTokenRequests.First != null)
                    {
                        blurTokenRequests.First.Value.OnUpdateUserBlurValue();
                    }
                    else
                    {
                        blurringToken.DisableCameraBlur();
                    }
                }
                else if (blurTokenRequests.Contains(tokenUser))
                {
                    blurTokenRequests.Remove(tokenUser);
                }
                else if (blurTokenRequests.Count == 0)
                {
                    blurringToken.DisableCameraBlur();
                }
            }

            /// <summary>
            /// Empties the queue without notifying any waiting user and switches the blur off.
            /// </summary>
            public void ForceReleaseTokens()
            {
                blurTokenRequests.Clear();
                blurringToken.DisableCameraBlur();
            }
            #endregion
        }
    }
}
