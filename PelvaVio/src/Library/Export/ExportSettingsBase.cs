/*
 * Builds a text export from a walk over configuration items. Subclasses supply the group, setting
 * and group-end lines through the three Create hooks, which return null here. Group headers wait
 * on a stack and setting lines wait in a pending body. Both are written only once a group proves
 * to hold an exported setting, so groups with no exported settings leave no lines. The index is
 * the nesting depth passed to every hook, and GetOutput stays null until something is appended.
 */
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Settings;
using System.Collections;

namespace PelvaVio.Library.Export
{
    public abstract class ExportSettingsBase : IVisitConfigHost
    {
        private Stack _groupLines = new Stack(3);

        protected bool _ExportOnlyVisible;
        /// <summary>
        /// GroupStarted raises this after creating the header and GroupEnded lowers it first, so a
        /// group's header and its end line get the same depth.
        /// </summary>
        private int _Index;
        protected string _FinalCsvOutput;
        private string _strInterBody;

        public ExportSettingsBase(bool ExportOnlyVisibleSettings, int StartingIndex = 0)
        {
            _Index = StartingIndex;
            _ExportOnlyVisible = ExportOnlyVisibleSettings;
        }

        protected virtual string CreateGroupLine(int Index, string Name)
        {
            return null;
        }

        protected virtual string CreateSettingLine(int Index, ConfigUiItem Item)
        {
            return null;
        }

        protected virtual string CreateGroupEndLine(int Index)
        {
            return null;
        }

        private void ProcessGroupChildren()
        {
            // ToArray gives the top of the stack first, so walking backwards writes the outermost
            // header first, then the inner ones, then the pending body.
            object[] data = _groupLines.ToArray();
            for (int index = data.Length - 1; index > -1; index--)
            {
                _FinalCsvOutput += data[index]?.ToString();
            }

            _FinalCsvOutput += _strInterBody;
            _groupLines.Clear();
            _strInterBody = null;
        }

        public virtual void VistedStarted(IConfigUiHost Host, ConfigXmlInfo ConfigInfo)
        {

        }

        public void Visit(ConfigUiItem Item)
        {
            string newLine = null;

            if (Item.UserName != null && Item.RwType == RWType.WRITEABLE)
            {
                // Visibility flag only respected in Final CSV
                if (!_ExportOnlyVisible || (Item.IsVisible && Item.Parent.IsVisible))
                {
                    newLine = CreateSettingLine(_Index, Item);
                }
            }

            // If in a group, the body (held in _strInterBody) must be created first
            // and then added to _FinalCsvOutput before the group lines are added
            if (newLine != null)
            {
                if (_groupLines.Count == 0)
                {
                    _FinalCsvOutput += newLine;
                }
                else
                {
                    _strInterBody += newLine;
                }
            }
        }

        public void GroupStarted(ConfigUiItem Item)
        {
            if (_strInterBody != null)
            {
                // The next group has begun. The child lines of the previous group are complete and must be processed.
                ProcessGroupChildren();
            }

            _groupLines.Push(CreateGroupLine(_Index, Item.UserName));
            _Index++;
        }

        public void GroupEnded(ConfigUiItem Item)
        {
            // There are three cases. A pending body is flushed and followed by an end line. A
            // header still waiting on the stack means the group was empty, so it is dropped and no
            // end line is written. An empty stack means the header was already written by an
            // earlier flush, so only the end line is added. Example: A { B { x } } writes A, B, x,
            // end(1), end(0).
            _Index--;
            if (_strInterBody != null)
            {
                ProcessGroupChildren();
                _FinalCsvOutput += CreateGroupEndLine(_Index);
            }
            else
            {
                // Group with no content
                if (_groupLines.Count != 0)
                {
                    _groupLines.Pop();
                }
                else
                {
                    _FinalCsvOutput += CreateGroupEndLine(_Index);
                }
            }
        }

        public virtual void VisitEnded()
        {
        }

        public string GetOutput
        {
            get { return _FinalCsvOutput; }
        }
    }
}
