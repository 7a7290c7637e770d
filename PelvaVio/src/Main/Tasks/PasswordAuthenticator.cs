/*
 * Runs password prompts one at a time through a single PasswordView. A request that arrives while
 * another is active waits in _Queue. Each entry of the view is checked asynchronously against the
 * stored hash on the UI scheduler. A wrong password reopens the view with an error flag until the
 * allowed tries are used up. Each request's callback gets exactly one AuthenticationResult, and
 * then the next queued request is taken from the end of the list, so the newest waiting request is
 * served first.
 */
using PelvaVio.GUI.ViewModels;
using PelvaVio.UiCore;
using PelvaVio.UiCore.Settings.Password;
using ZenteVel;
using System;
using System.Collections.Generic;

namespace PelvaVio.Main.Tasks
{
    public class PasswordAuthenticator
    {
        /// <summary>
        /// Tuple items: controller type, serial number, stored hash, allowed tries and result
        /// callback.
        /// </summary>
        private List<Tuple<string, string, byte[], int, Action<AuthenticationResult>>> _Queue;
        /// <summary>
        /// Null means no prompt is active, so the next Authenticate call opens the view instead of
        /// queueing.
        /// </summary>
        private Tuple<string, string, byte[], int, Action<AuthenticationResult>> _CurrentHash;
        /// <summary>
        /// Counts the view callbacks for the current request, cancel included, and is reset to zero
        /// whenever a request completes.
        /// </summary>
        private int _UserTries;
        private PasswordView _View;
        private PasswordHash _HashCheck;

        public PasswordAuthenticator()
        {
            Init();
        }

        public void Init()
        {
            _Queue = new List<Tuple<string, string, byte[], int, Action<AuthenticationResult>>>(2);
            _View = new PasswordView();
        }

        public void Authenticate(string ControllerType, string SerialNumber, byte[] Hash, int PasswordTries, Action<AuthenticationResult> Callback)
        {
            // Only the first request opens the view. Later ones are queued until
            // GetNextPasswordToValidate picks them up.
            if (_CurrentHash == null)
            {
                _CurrentHash = System.Tuple.Create(ControllerType, SerialNumber, Hash, PasswordTries, Callback);
                _View.Open(ControllerType, SerialNumber, ViewCallback);
            }
            else
            {
                Tuple<string, string, byte[], int, Action<AuthenticationResult>> item =
                    System.Tuple.Create(ControllerType, SerialNumber, Hash, PasswordTries, Callback);

                _Queue.Add(item);
            }
        }

        private void Authenticate(Tuple<string, string, byte[], int, Action<AuthenticationResult>> Item)
        {
            Authenticate(Item.Item1, Item.Item2, Item.Item3, Item.Item4, Item.Item5);
        }

        private void ViewCallback(bool Canceled, string Password)
        {
            // Incremented before the cancel check, though a cancel resets it anyway.
            _UserTries++;

            if (Canceled)
            {
                _CurrentHash.Item5(AuthenticationResult.UserCanceled);
                _CurrentHash = null;
                _UserTries = 0;
                GetNextPasswordToValidate();
                return;
            }

            _HashCheck = new PasswordHash();

            _HashCheck.ValidatePasswordAsnc(Password, _CurrentHash.Item3).ContinueWith((PrevTask) =>
            {
                if (PrevTask.Result)
                {
                    _CurrentHash.Item5(AuthenticationResult.Authenticated);
                }
                else
                {
                    // With Item4 = 3, the first and second wrong entries give counts 1 and 2,
                    // which are below 3, so the view reopens. The third gives 3, which is not
                    // below 3, so ExceededGuesses is reported. With Item4 = 0, the first wrong
                    // entry fails at once.
                    if (_UserTries < _CurrentHash.Item4)
                    {
                        _View.Open(_CurrentHash.Item1, _CurrentHash.Item2, ViewCallback);
                        // Set after Open so the reopened view shows the error state.
                        _View.PasswordError = true;
                        return;
                    }

                    _CurrentHash.Item5(AuthenticationResult.ExceededGuesses);
                }

                _CurrentHash = null;
                _UserTries = 0;
                GetNextPasswordToValidate();
            }, UiContext.CurrentSch);
        }

        private void GetNextPasswordToValidate()
        {
            if (_Queue.Count > 0)
            {
                // _CurrentHash is already null, so this call opens the view for the item and does
                // not re-queue it. Removing the last index afterward drops that same item.
                Authenticate(_Queue[_Queue.Count - 1]);
                _Queue.RemoveAt(_Queue.Count - 1);
            }
            else
            {
                // The view closes only when no request is waiting, so back-to-back requests reuse
                // the open view.
                _View.Close();
            }
        }
    }
}
