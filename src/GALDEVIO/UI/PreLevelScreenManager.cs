/*
 * Opens and closes the pre-level menu and keeps its open subscreens on a stack whose top is the
 * visible one. Each entry event resets everything through init, saves the current UI view mode and
 * switches to PreLevelScreen. It then pushes a first subscreen: the character screen, path select
 * when no path is chosen, or the skill tree. Confirms from subscreens push gun select or the skill
 * tree. Back pops one level, and when the stack empties it closes the menu and restores the saved
 * view mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using GALDEVIO.UI.PreLevel;
using CanvasGroupExtension;

namespace GALDEVIO.UI
{
    public class PreLevelScreenManager : MyBehaviour
    {
        private CanvasGroup canvasGroup;

        private GunSelectScreenController gunSelectScreenController;
        private CharacterScreenController characterScreenController;
        private SkillTreeScreenController skillTreeScreenController;
        private PathSelectScreenConroller pathSelectScreenConroller;

        private IPreLevelSubscreen[] subscreens;

        /// <summary>
        /// Screens below the top are disabled. Each is re-enabled when it returns to the top.
        /// </summary>
        private Stack<IPreLevelSubscreen> enabledScreens = new Stack<IPreLevelSubscreen>();

        private GUIControl.GameViewMode previousViewMode;

        private bool IsPreLevelScreen;

        public override void Awake()
        {
            base.Awake();
            canvasGroup = gameObject.GetComponent<CanvasGroup>();
            subscreens = gameObject.GetComponentsInChildren<IPreLevelSubscreen>();

            gunSelectScreenController = gameObject.GetComponentInChildren<GunSelectScreenController>();
            characterScreenController = gameObject.GetComponentInChildren<CharacterScreenController>();
            skillTreeScreenController = gameObject.GetComponentInChildren<SkillTreeScreenController>();
            pathSelectScreenConroller = gameObject.GetComponentInChildren<PathSelectScreenConroller>();
        }

        public override void Start()
        {
            base.Start();

            canvasGroup.Disable();

            characterScreenController.OnTabConfirmed += onCharacterScreenTabConfirmed;
            pathSelectScreenConroller.OnPathConfirmed += onPathConfirmed;
        }

        protected override void SubscribeForEvents()
        {
            Subscribe<OnPreLevelScreenEnableEvent>(onPreLevelScreenEnable);
            Subscribe<OnCharacterScreenEnableEvent>(onCharacterScreenEnable);
            Subscribe<OnSkillTreeScreenEnable>(onSkillTreeEnable);
            Subscribe<InputBloodsuckingOrBackEvent>(onBackPressed);

            Subscribe<CloseActiveTabEvent>(onCloseTab);
        }
        private void onCloseTab(EventContextBase context)
        {
            // A tab only closes when there is a screen beneath it to return to, so the bottom
            // screen stays open.
            if(enabledScreens.Count > 1)
            {
                IPreLevelSubscreen screen = enabledScreens.Pop();
                screen.DisableSubscreen();
                
                enabledScreens.Peek().ReeanbleSubscreen();
            }
        }
        private void onPathConfirmed(SkillControl.SkillPath path)
        {
            // Passes true for isTemporaryPath, whereas the route from the character tab passes
            // false.
            openSkillTree(true, path);
        }

        private void disableAllSubscreens()
        {
            foreach (IPreLevelSubscreen subscreen in subscreens)
                subscreen.DisableSubscreen();
        }

        private void onCharacterScreenEnable(EventContextBase context)
        {
            RequestSkillsEventContext skillsContext = new RequestSkillsEventContext(this, SkillControl.SkillPath.Unselected);
            Notify<RequestSkillsEvent>(skillsContext);

            // With no path chosen and no unassigned stars, the menu doesn't open.
            if (skillsContext.CurrentPath == SkillControl.SkillPath.Unselected && skillsContext.UnassignedStars == 0)
                return;

            IsPreLevelScreen = false;

            init();

            previousViewMode = UIControll.instance.ViewMode;
            UIControll.instance.ViewMode = GUIControl.GameViewMode.PreLevelScreen;

            if (skillsContext.CurrentPath == SkillControl.SkillPath.Unselected)
            {
                // Listens for skill data changes so that, once a path is chosen, the path-select
                // entry in the stack can be replaced.
                Subscribe<UpdateSkillDataEvent>(OnSkillDataUpdate);

                pathSelectScreenConroller.EnableSubscreen();
                enabledScreens.Push(pathSelectScreenConroller);
            }
            else
            {
                characterScreenController.EnableSubscreen();
                enabledScreens.Push(characterScreenController);
            }
        }
        private void OnSkillDataUpdate(EventContextBase context)
        {
            RequestSkillsEventContext skillContext = context as RequestSkillsEventContext;

            if(skillContext.CurrentPath != SkillControl.SkillPath.Unselected)
            {
                // Draining into a temporary stack reverses the order, and draining back restores
                // it. Each path-select entry becomes the character screen while the others keep
                // their places, so [pathSelect, skillTree] from the bottom becomes [character,
                // skillTree].
                Stack<IPreLevelSubscreen> tempStack = new Stack<IPreLevelSubscreen>();

                while(enabledScreens.Count > 0)
                {
                    IPreLevelSubscreen screen = enabledScreens.Pop();
                    if (screen is PathSelectScreenConroller)
                        tempStack.Push(characterScreenController);
                    else
                        tempStack.Push(screen);
                }

                while (tempStack.Count > 0)
                {
                    IPreLevelSubscreen screen = tempStack.Pop();
                    enabledScreens.Push(screen);
                }
            }

        }

        private void onPreLevelScreenEnable(EventContextBase context)
        {
            IsPreLevelScreen = true;

            init();

            // Saved before switching, so backing out of the last screen can restore it.
            previousViewMode = UIControll.instance.ViewMode;
            UIControll.instance.ViewMode = GUIControl.GameViewMode.PreLevelScreen;

            characterScreenController.EnableSubscreen();
            enabledScreens.Push(characterScreenController);
        }

        private void onSkillTreeEnable(EventContextBase context)
        {
            init();

            previousViewMode = UIControll.instance.ViewMode;
            UIControll.instance.ViewMode = GUIControl.GameViewMode.PreLevelScreen;

            RequestSkillsEventContext skillsContext = new RequestSkillsEventContext(this, SkillControl.SkillPath.Unselected);
            Notify<RequestSkillsEvent>(skillsContext);

            if(skillsContext.CurrentPath == SkillControl.SkillPath.Unselected)
            {
                Subscribe<UpdateSkillDataEvent>(OnSkillDataUpdate);

                pathSelectScreenConroller.EnableSubscreen();
                enabledScreens.Push(pathSelectScreenConroller);
            }
            else
            {
                openSkillTree(false, skillsContext.CurrentPath);
            }

        
        }

        private void onBackPressed(EventContextBase context)
        {
            if(enabledScreens.Count > 0)
            {
                // Back is ignored while path select is on top.
                if (enabledScreens.Peek() is PathSelectScreenConroller)
                    return;

                IPreLevelSubscreen screen = enabledScreens.Pop();
                screen.DisableSubscreen();
            }

            // An empty stack closes the whole menu. Otherwise the screen now on top is re-enabled.
            if (enabledScreens.Count == 0)
            {
                UIControll.instance.ViewMode = previousViewMode;

                disableAllSubscreens();

                canvasGroup.Disable();
            }
            else
            {
                enabledScreens.Peek().ReeanbleSubscreen();

            }
        }

        private void onCharacterScreenTabConfirmed(int tabID)
        {
            // Tab 0 opens gun select. Any other tab opens the skill tree for the path currently
            // held in the skill data.
            if(tabID == 0)
            {
                openGunSelect();
            }
            else
            {
                RequestSkillsEventContext skillsContext = new RequestSkillsEventContext(this, SkillControl.SkillPath.Unselected);
                Notify<RequestSkillsEvent>(skillsContext);

                openSkillTree(false, skillsContext.CurrentPath);
            }
        }

        /// <summary>
        /// Disables every subscreen and empties the stack, so each entry event starts a fresh
        /// history. IsPreLevelScreen must be set before this call, because its value goes out in
        /// the button-tip signal.
        /// </summary>
        private void init()
        {
            disableAllSubscreens();

            enabledScreens.Clear();

            canvasGroup.Enable();

            Notify<ButtonTipDisjunctSignalEvent>(new ButtonTipDisjunctSignalEventContext(this, "IsPreLevel", IsPreLevelScreen));
        }

        private void openSkillTree(bool isTemporaryPath, SkillControl.SkillPath path)
        {
            // The screen beneath is disabled but left on the stack, so back returns to it.
            if (enabledScreens.Count > 0)
                enabledScreens.Peek().DisableSubscreen();

            enabledScreens.Push(skillTreeScreenController);
            skillTreeScreenController.EnableSubscreen(isTemporaryPath, path);
        }

        private void openGunSelect()
        {
            // Peek needs a screen already on the stack, as there is when the character screen's
            // tab confirm calls this.
            enabledScreens.Peek().DisableSubscreen();

            enabledScreens.Push(gunSelectScreenController);
            gunSelectScreenController.EnableSubscreen();
        }
    }
}
