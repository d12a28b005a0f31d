using EmbeddedUI;
using EmbeddedUI.Extensions;
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace EmbeddedUI
{
    /// <summary>
    /// Selectable feature row for the wizard tree. isChecked is the item's own selection; IsChecked
    /// adds the three-state view over visible children.
    /// </summary>
    public class FeatureItem : INotifyPropertyChanged
    {
        public readonly string FeaId;
        public readonly int Level;
        public readonly string DirectoryId;
        public readonly FeatureAttributes Attributes;
        public InstallState Installed { get; private set; } = InstallState.Unknown;
        private Boolean isChecked;
        private readonly Boolean defCheck;
        public class ModuleInfo
        {
            public string Source;
            public string[] Prerequisites;
            public bool Installed;
            public string ProductCode;
            public bool RemovePrevious;
            public string OldPath;
        }
        public ModuleInfo Module;

        //парент и тайтл динамические, так как айдишник формируется из того, что находится в таблице... ...
        public string ParentId { get; private set; }
        public string Title { get; private set; }
        public string Description { get; private set; }
        public int Display { get; private set; }
        public bool ModuleInstalled => Module != null && Module.Installed;

        public FeatureItem(string feaId, string parentId, string title, string desc, int display, int level, string dirId, int attrs, int ownerLevel, ModuleInfo ownerMod = null)
        {
            FeaId = feaId;
            ParentId = parentId;
            Title = title;
            Description = desc;
            Display = display;
            Level = level;
            DirectoryId = dirId;
            Attributes = (FeatureAttributes)attrs;
            Module = ownerMod;
            // The default selection is fixed here from the owner's install level, and
            // CheckByDefault returns to it.
            defCheck = DefItemCheck(ownerLevel);
            isChecked = defCheck;
            ParentItem = null;
            // Stays null until InitBranch. HasChild treats null as having no children.
            ChildList = null;//must be null

            SelfCost = new DiskSpace(0, 0);
        } //FeatureItem

        public DiskSpace SelfCost { get; private set; }
        public void AddCost(DiskSpace cost)
        {
            // Adds into the existing SelfCost object rather than replacing it.
            SelfCost.Add(cost);
        }
        public string Tips
        {
            get
            {
                var result = Description;
                var costStr = SelfCost.TotalBytes.ToMegabytesStr();
                // A size of "0" adds no line. With neither a description nor a size, the title is
                // shown.
                if (costStr.IsDefined() && costStr != "0")
                {
                    if (result.IsDefined())
                        result += Environment.NewLine;
                    result += $"Размер: {costStr} МБ";
                }

                if (result.NotDefined())
                    result = Title;
                return result;
            }
        }
        public Boolean IsRequired => Attributes.HasFlag(FeatureAttributes.UIDisallowAbsent);
        /// <summary>
        /// Level 0 both hides and locks the item; Display 0 only hides it.
        /// </summary>
        public Boolean IsHidden => Display == 0 || Level == 0;
        public Boolean IsReadOnly => IsRequired || Level == 0;
        public Boolean IsDisabled => Level == 0;

        public FeatureItem ParentItem { get; private set; } = null;
        public List<FeatureItem> ChildList { get; private set; } = null;
        public Boolean HasChild => ChildList != null && ChildList.Count >= 1;
        public Boolean HasParents => ParentItem != null || !string.IsNullOrEmpty(ParentId);
        public Boolean IsRootItem => !HasParents;

        //должет быть вызван обязательно и один раз! (кроме тех ,которые формируются по умолчанию, когда парент уже есть)
        public void InitBranch(FeatureItem parent, List<FeatureItem> children)
        {
            ParentItem = parent;
            ChildList = children;
        }

        public void InitOrder(int position, string parentId)
        {
            // Positions map to even nonzero values, so 0 gives 2 and 3 gives 8. Reordered items
            // are therefore never hidden by Display.
            Display = position*2 + 2;
            ParentId = parentId;
        }

        public Boolean IsInstallLocal
        {
            get
            {
                // Recurses upward. Any unchecked ancestor makes the item not local, whatever its
                // own flag.
                if (ParentItem != null && !ParentItem.IsInstallLocal) //если уже рут чекнут как 3-стэйт, не проверяем дальше даже
                    return false;
                return isChecked;
            }
        }

        //default select on screen
        private Boolean DefItemCheck(int installLevel)
        {
            //item (exec level) (install level)
            //0                   1->0 2->0
            //1                   1->1 2->0
            //2                   1->1 2->1

            if (IsRequired)
                return Level != 0;

            // Level 0 is never selected, and required items are selected at any nonzero level.
            // Others are selected only when Level does not exceed installLevel, so Level 2 with
            // install level 1 gives false.
            return Level != 0 && !(Level > installLevel);
        }
        public void CheckByDefault()
        {
            SetChecked(defCheck);
        }
        private void CheckByLevel(int installLevel)
        {
            SetChecked(DefItemCheck(installLevel));
        }
        public void SetRequest(InstallState state)//not WPF-connected here
        {
            var isLocal = (state == InstallState.Local);
            SetChecked(isLocal);//force required state
        }
        public void SetInstalled(InstallState state)//not WPF-connected here
        {
            Installed = state;
            SetChecked(state == InstallState.Local);
        }
        public void CheckByInstalled()
        {
            // Selects only features currently installed locally. Read-only items keep their state.
            var doReset = Installed == InstallState.Local;

            SetChecked(doReset);
        }

        public bool RawItemCheck => isChecked;

        //is checked is NULLABLE param impl start from there!
        //Three state (chk->NULL->UNchk): itens that are usually checked and not in conflict state (item has no parent or all parents are checked as true state);
        //Three state (chk->NULL->UNchk): item is read-only ("locked");
        //State (chk<->UNchk): items in conflict; have descendent item that are checked as true state
        public Nullable<Boolean> IsChecked
        {
            get
            {
                // The item's own unchecked flag wins over its children.
                if (!isChecked)
                    return false;

                if (HasChild)
                {
                    //BEGIN
                    bool allChecked = true;
                    // Hidden children are ignored. One unchecked visible child makes a checked
                    // parent indeterminate (null).
                    foreach (var i in ChildList)
                        if (!i.IsHidden)//сомнительно однако
                            allChecked = allChecked && i.isChecked;

                    //(3d - IsChecked)
                    if (!allChecked)
                        return null;
                    //END
                }

                return true;
            }

            set
            {
                // Clicking to indeterminate is treated as unchecking.
                if (!value.HasValue) //if user setup null (i.e. 3DCheckbox)
                    value = false; //set uncheck
                var changed = SetChecked(value.Value); //do refresh only if user changed itself

                if (changed)
                {
                    //parent for item that has no parents
                    if (value == true && HasChild)
                    {
                        // Visible children are reset by level only when none of them was selected,
                        // using this item's Level as the threshold. Hidden children are always
                        // selected.
                        bool noneChecked = ChildList.All(f => f.IsHidden || f.isChecked == false);//whether without any selection menu-branch
                        foreach (var i in ChildList)
                        {
                            if (i.IsHidden)
                                i.SetChecked(true);
                            else if (noneChecked)
                                i.CheckByLevel(this.Level);
                        }
                    }
                    //control parent menu item, at 2nd-parent item - chek 1st-parent item as result root items
                    if (this.ParentItem != null)
                    {
                        if (value == false)
                        {
                            // Unchecking the last checked sibling unchecks the parent too. Either
                            // way the parent is told to refresh its three-state value.
                            if (ParentItem.ChildList.All(f => f.isChecked == false))
                                this.ParentItem.SetChecked(false);
                        }

                        this.ParentItem.OnPropertyChanged("IsChecked");
                    }
                }
            }
        }

        private Boolean SetChecked(Boolean value)
        {
            var changed = false;
            // Read-only items never change. Returns true only for an actual change, which gates
            // the cascade in the setter.
            if (!IsReadOnly && isChecked != value)
            {
                isChecked = value;
                changed = true;
                OnPropertyChanged("IsChecked");
            }

            return changed;
        }
        public Boolean IsThreeState => HasChild;
        /// <summary>
        /// Follows the parent's own flag, not its three-state value.
        /// </summary>
        public Boolean IsEnabled => ParentItem == null || ParentItem.isChecked;
        public Visibility CheckBoxVisibility => Visibility.Visible;
        public Visibility ItemVisibility => IsHidden ? Visibility.Collapsed : Visibility.Visible;


        //indents
        public Thickness ItemMargin
        {
            get
            {
                Thickness thk = new Thickness(3, 2, 3, 2);
                // Every child, at any depth, gets the same single 24-unit indent.
                if (HasParents)
                    thk.Left += 24;

                return thk;
            }
        }


        //---event objects
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propName));
        }//OnPropertyChanged
        //---
    }//FeatureItem
}
