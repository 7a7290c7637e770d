using System.Collections.Generic;
using PelvaVio.GUI.Manager;
using ZenteVel;
using ZenteVel.GUI;
using ZenteVel.Tasks;

namespace PelvaVio.GUI.ViewModels.TaskNotification
{
    /// <summary>
    /// The popup shown in the active view while task groups run.
    /// </summary>
    public class TasksNotification : ViewBase
    {
        private static TasksNotification _View;
        private readonly List<TaskGroup> _Groups = new List<TaskGroup>();

        public static void Init()
        {
            _View = new TasksNotification();
        }

        /// <summary>
        /// Shows the popup until the group and the others shown finish. Nothing is shown for a
        /// hidden group, or before Init (the program without its windows).
        /// </summary>
        internal static void Add(TaskGroup Group)
        {
            if (_View == null || Group.Hidden)
            {
                return;
            }

            _View._Groups.Add(Group);
            _View.NotifyPropertyChanged("RunningGroups");
            Group.Finished += (s, e) => UiContext.CurrentContext.Post(_ => _View.Finished(Group), null);
            GuiMng.Get.AddPopup(_View);
        }

        public int RunningGroups
        {
            get { return _Groups.Count; }
        }

        private void Finished(TaskGroup Group)
        {
            _Groups.Remove(Group);
            NotifyPropertyChanged("RunningGroups");

            // Another popup shown since (one the user edits) stays.
            if (_Groups.Count == 0 && GuiMng.Get.Popup == this)
            {
                GuiMng.Get.RemovePopup();
            }
        }
    }
}
