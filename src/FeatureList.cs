/*
 * Builds the installer's feature selection list from the session's MSI database and recomputes
 * disk-space totals whenever any feature changes. Construction runs MakeFeaList, which calls
 * LoadFeatures: ReadFeaTable reads the features, LoadFeaCosts supplies per-feature costs, and
 * LoadFeaStates adds installed states. MakeFeaList then attaches the extra items to their parents,
 * and MakeTree links parents to children and sorts the list. The constructor then subscribes to
 * every item's PropertyChanged, so each change reruns one full pass over all items. Most database
 * steps swallow exceptions and return whatever they collected up to that point.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;
using EmbeddedUI.Extensions;


namespace EmbeddedUI
{
/// <summary>
/// Items are held in the order MakeTree leaves them, and all totals are plain properties that
/// Item_PropertyChanged refreshes together.
/// </summary>
public class FeatureList : ObservableCollection<FeatureItem>
{
    ///<summary>Размер всех установится компонентов из заданных интерфейсом</summary>
    public DiskSpace RequestedSize { get; private set; }

    ///<summary>Весь размер установленных + размер всех устанавливаемых компонентов из заданных интерфейсом (Без фиче требующих обязательной установки)</summary>
    public DiskSpace RequestedFull { get; private set; }

    ///<summary>Размер компонентов в том состоянии, какое задано при запуске программы. Устанавливаемых и уже установленных по установочному пакету</summary>
    public DiskSpace EstimatedSize { get; private set; }

    ///<summary>Размер компонентов в том состоянии, какое задано при запуске программы. Устанавливаемых и уже установленных по установочному пакету и фиче требующих обязательной установки</summary>
    public DiskSpace EstimatedFull { get; private set; }

    ///<summary>Расчеты дисков закончены</summary>
    public bool IsCostingComplete {
        // RequestedSize is assigned only at the end of a recalculation pass, so this stays false
        // until a first pass reaches that point without an exception.
        get { return RequestedSize != null; }
    }

    ///<summary>Список находится в состоянии все выбраны. Кроме скрытых компонентов</summary>
    public bool IsAllChecked { get; private set; }

    ///<summary>Есть элементы для отображения</summary>
    public bool HasDisplayItems { get; private set; }

    /// <summary>
    /// extraItems may be null. Non-null items get their request state and order set before they
    /// join the loaded features and the tree is built.
    /// </summary>
    public FeatureList(Session session, List<FeatureItem> extraItems)
        : base(MakeFeaList(session, extraItems))
    {
        foreach (var item in this.Items)
        {
            // Any change to any item triggers a full recount of every total rather than an
            // incremental update.
            item.PropertyChanged += Item_PropertyChanged;
        }
        // Инициализация и подсчет размеров
        Item_PropertyChanged(null, null);

        try
        {
            // True when at least one root item is visible. If evaluating the items throws, the
            // list is treated as having something to show.
            HasDisplayItems = this.Items.Count(i => (i.IsRootItem && !i.IsHidden)) > 0;
        }
        catch (Exception)
        {
            HasDisplayItems = true;
        }
    }

    ///<summary>Изменен состав в списке выбранных компонентов</summary>
    void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        try
        {
            // Totals are rebuilt from zero on each call, so the result depends only on the items'
            // current state and never on earlier calls.
            EstimatedSize    = new DiskSpace(0, 0);
            EstimatedFull    = new DiskSpace(0, 0);
            RequestedFull    = new DiskSpace(0, 0);
            IsAllChecked     = true;

            long deltaSystem = 0, deltaInstall = 0;
            foreach (var item in this.Items)
            {
                // An item counts as present before this run when MSI reports it installed locally
                // or when its module flag is set.
                bool wasInstalled     = item.Installed == InstallState.Local || item.ModuleInstalled;
                bool becameInstall    =  item.IsInstallLocal;
                bool becameAbsent     = !becameInstall;

                if (becameInstall)
                {
                    EstimatedSize.Add(item.SelfCost);
                }
                if (!item.IsDisabled)
                {
                    EstimatedFull.Add(item.SelfCost);
                }
                // Every enabled item not yet present is added here, whether or not it is currently
                // selected.
                if (!wasInstalled && !item.IsDisabled)
                {
                    RequestedFull.Add(item.SelfCost);
                }
                // RequestedSize is a net change. A new item with SelfCost (system 100, install
                // 400) adds (100, 400), and an installed item now removed with (30, 50) subtracts
                // that, giving (70, 350). The result is negative when more is removed than added.
                if (!wasInstalled && becameInstall)
                {
                    deltaSystem  += item.SelfCost.SystemDriveCost;
                    deltaInstall += item.SelfCost.InstallDriveCost;
                }
                if (wasInstalled && becameAbsent)
                {
                    deltaSystem  -= item.SelfCost.SystemDriveCost;
                    deltaInstall -= item.SelfCost.InstallDriveCost;
                }

                // Hidden items are ignored. Any visible item whose IsChecked is anything other
                // than true clears the flag.
                if (!item.IsHidden && item.IsChecked != true)
                {
                    IsAllChecked = false;
                }
            }
            RequestedSize = new DiskSpace(deltaSystem, deltaInstall);

            // None of the totals raise change notifications of their own, so this Reset event is
            // what tells listeners to reread both the items and the totals.
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        catch (Exception)
        {
        }
    }

    ///<summary>Выбрать все доступные компоненты</summary>
    public void CheckAll(bool value)
    {
        // Hidden items keep their state. Each assignment is guarded separately, so one failing
        // item does not stop the rest.
        foreach (var item in this.Items)
        {
            try
            {
                if (!item.IsHidden)
                {
                    item.IsChecked = value;
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Only Default and Local have an effect; any other InstallState value leaves every item
    /// untouched.
    /// </summary>
    public void CheckBy(InstallState by)
    {
        foreach (var item in this.Items)
        {
            if (by == InstallState.Default)
            {
                item.CheckByDefault();
            }
            else if (by == InstallState.Local)
            {
                item.CheckByInstalled();
            }
        }
    }


    #region Feature table and cost

    /// <summary>Загрузка фич из таблицы фич и фиче размеров.</summary>
    public static List<FeatureItem> LoadFeatures(Session session, bool forceAllowAbsent)
    {
        // Сначла уровни для устанавливаемых по UILevel, no Reinstall и Fileds в Use
        var list = ReadFeaTable(session, forceAllowAbsent);

        // Пересчитать размер. Добавить стоимость файлов в списку
        var dict = LoadFeaCosts(session);
        // Features with no entry in the cost map, such as those without files or whose components'
        // conditions are all false, get nothing added.
        foreach (var item in list)
        {
            if (dict.ContainsKey(item.FeaId))
            {
                var cost = dict[item.FeaId];
                item.AddCost(cost);
            }
        }

        // Installed states are applied last, after costs, and only when the product is already on
        // the machine.
        if (session.IsInstalled())
        {
            // Подставить состояние установленных компонентов
            LoadFeaStates(session, list);
        }
        return list;
    }

    internal static List<FeatureItem> MakeFeaList(Session session, List<FeatureItem> extraItems)
    {
        var list = LoadFeatures(session, false);

        if (extraItems != null)
        {
            // When the product is already installed, an extra item whose module is not installed
            // but is marked checked is requested Absent.
            bool isUninst = session.IsInstalled();
            foreach (var item in extraItems)
            {
                if (isUninst && !item.ModuleInstalled)
                {
                    if (item.RawItemCheck)
                    {
                        item.SetRequest(InstallState.Absent);
                    }
                }


                // The parent is looked up among everything already in the list, including extra
                // items added earlier in this loop, so an extra item can hang under an earlier
                // extra item.
                var parent = list.FirstOrDefault(x => x.FeaId == item.ParentId);
                int num;
                string parentId;
                if (parent != null)
                {
                    // num is the number of siblings already present; a parent with three children
                    // gives 3. With no parent found, the item becomes a root and counts the
                    // existing roots instead.
                    num = list.Count(x => x.ParentId == parent.FeaId);
                    parentId = parent.FeaId;

                    // An installed extra module forces its parent to be requested Local unless the
                    // parent is already marked checked.
                    if (item.ModuleInstalled && !parent.RawItemCheck)
                    {
                        parent.SetRequest(InstallState.Local);
                    }
                }
                else
                {
                    num = list.Count(x => x.IsRootItem);
                    parentId = "";
                }

                item.InitOrder(num, parentId);
                list.Add(item);
            }
        }

        MakeTree(list);
        return list;
    }

    static void MakeTree(List<FeatureItem> list)
    {
        // Создание родительских ссылок, дерева
        foreach (var item in list)
        {
            // An empty child list is turned into null before it is passed to InitBranch.
            var children = list.FindAll(j => j.ParentId == item.FeaId);
            if (children != null && children.Count < 1)
            {
                children = null;
            }

            // When ParentId is not defined or matches no feature, the item gets a null parent, and
            // FeaOrder then ranks it as a root.
            List<FeatureItem> parents = item.ParentId.IsDefined() ? list.FindAll(j => j.FeaId == item.ParentId) : null;
            var parent = (parents != null && parents.Count > 0) ? parents[0] : null;

            item.InitBranch(parent, children);
        }

        // Сортировка на месте, в исходном списке
        list.Sort((x,y) => FeaOrder(x).CompareTo(FeaOrder(y)));
    }

    // Тотальная сортировка по пользовательскому порядку или порядку создания
    private static double FeaOrder(FeatureItem f)
    {
        // Hidden items get -1 and sort first. A root with Display 2 gets 20000, and its child with
        // Display 3 gets 20003, which lands after the parent and before a root with Display 3
        // (30000). Only the direct parent's Display enters the key. List.Sort is not stable, so
        // items with equal keys can come out in any order.
        double res = 0;
        if (f.IsHidden)        {res = -1;}
        else if (f.ParentItem != null)
        {
            res = f.ParentItem.Display*10000;
            res += f.Display;
        }
        else 
        {
            res = f.Display*10000;
        }
        return res;
    }

    static List<FeatureItem> ReadFeaTable(Session session, bool forceAllowAbsent)
    {
        var list = new List<FeatureItem>();
        try
        {
            // Read once and passed to every FeatureItem.
            int uiLevel = session.GetInstallLevel();

            Database db = session.Database;
            // Selects the whole Feature table in its standard column order: 1 Feature, 2
            // Feature_Parent, 3 Title, 4 Description, 5 Display, 6 Level, 7 Directory_, 8
            // Attributes.
            string sql = db.Tables["Feature"].SqlSelectString;
            using (var view = db.OpenView(sql))
            {
                view.Execute();
                foreach (Record rec in view)
                {
                    using (rec)
                    {
                        string fid      = rec.GetString(1);
                        int level       = rec.GetInteger(6);
                        // The table level is replaced by the first matching Condition row, unless
                        // preselection properties are set.
                        level           = EvaluateFeaLevel(session, fid, level);
                        int attributes  = rec.GetInteger(8);
                        if (forceAllowAbsent)
                        {
                            // With this bit cleared, the user can deselect a feature the package
                            // would otherwise forbid removing.
                            attributes &= ~(int)FeatureAttributes.UIDisallowAbsent; // убрать атрибут запрета отказа от установки
                        }

                        // A null parent id is stored as an empty string, the same value
                        // MakeFeaList gives to extra items without a parent.
                        list.Add(new FeatureItem(fid, rec.GetString(2) ?? "", rec.GetString(3), rec.GetString(4), rec.GetInteger(5), level, rec.GetString(7), attributes, uiLevel, null));
                    }
                }
            }
        }
        catch (Exception)
        {
        }
        // If anything throws, the features read up to that point are returned.
        return list;
    }

    // Компоненты каталогов INSTALLDIR и вложенных.
    static HashSet<string> QueryInstalldirComps(Database db)
    {
        var installDirs = new HashSet<string>();
        try
        {
            Dictionary<string, string> componentDirs = db.FetchPairs("Component", "Directory_", false);
            Dictionary<string, string> directoryParents = db.FetchPairs("Directory", "Directory_Parent", false);

            foreach (var kv in componentDirs)
            {
                try
                {
                    string componentId = kv.Key;
                    string dirname = kv.Value;  // имя текущей дир-ии
                    // Walks up the Directory_Parent chain from the component's directory for at
                    // most 512 steps. For example, a component in a directory whose parent is
                    // INSTALLDIR is added after one step.
                    for (int i = 0; i < 512; i++)  // защита от рекуррентной цепочки
                    {
                        if (dirname == "INSTALLDIR")
                        {
                            installDirs.Add(componentId); // добавить Компонент каталога и вложенных в INSTALLDIR
                            break;
                        }
                        // A directory missing from the Directory table throws here, and the
                        // per-component catch then leaves that component out of the install-drive
                        // set.
                        var parent = directoryParents[dirname]; // имя родительской
                        // An empty parent or a self-parent marks the top of the tree, so a chain
                        // that ends there without meeting INSTALLDIR is not added.
                        if (string.IsNullOrEmpty(parent) || parent == dirname)
                        {
                            break;
                        }
                        dirname = parent;
                    }
                }
                catch (Exception) {}
            }
        }
        catch (Exception) {}
        return installDirs;
    }

    ///<summary>Стоимость по компонентам</summary>
    static Dictionary<string, DiskSpace> LoadFeaCosts(Session session)
    {
        Dictionary<string, DiskSpace> dict = new Dictionary<string, DiskSpace>();

        try
        {
            Database db = session.Database;
            
            // Заполнить словарь стоимости файлов по компонентам
            // с учетом где они загружаются. На системный, на установочный
            Dictionary<string, DiskSpace> componentCosts = new Dictionary<string, DiskSpace>();
            // Проверить компонент в INSTALLDIR и вложенных
            var installDirs = QueryInstalldirComps(db);

            // In the File table, columns 2 and 4 are Component_ and FileSize. The sizes of all
            // files in one component are summed into one entry, flagged by whether the component
            // sits under INSTALLDIR.
            string sql = db.Tables["File"].SqlSelectString;
            using (var view = db.OpenView(sql))
            {
                view.Execute();
                foreach (var rec in view)
                {
                    using (rec)
                    {
                        string componentId  = rec.GetString(2);
                        int size            = rec.GetInteger(4);

                        bool isInstallDrive = installDirs.Contains(componentId);
                        if (componentCosts.ContainsKey(componentId))
                            componentCosts[componentId].Add(isInstallDrive, size);
                        else
                            componentCosts.Add(componentId, new DiskSpace(isInstallDrive, size));
                    }
                }
            }

            try
            {
                // Драйвера, ничтожны
                var resTable = db.Tables["ReserveCost"];
                if (resTable != null)
                {
                    // ReserveCost rows follow the same pattern, with column 2 Component_ and
                    // column 4 ReserveLocal, and are added to the same per-component entries. If
                    // this table is missing or fails, the file costs already gathered are kept.
                    string sql2 = resTable.SqlSelectString;
                    using (var view = db.OpenView(sql2))
                    {
                        view.Execute();
                        foreach (var rec in view)
                        {
                            using (rec)
                            {
                                string compId     = rec.GetString(2);
                                int size          = rec.GetInteger(4);

                                bool isInstallDrive = installDirs.Contains(compId);
                                if (componentCosts.ContainsKey(compId))
                                    componentCosts[compId].Add(isInstallDrive, size);
                                else
                                    componentCosts.Add(compId, new DiskSpace(isInstallDrive, size));
                            }
                        }
                    }
                }
            }
            catch (Exception) {}

            // Собрать словарь компонент: условие, которое определяет устанавливать по умол. или нет
            // компоненты без условия (По умолчанию).или условие выполнимо (установить компонент по умол)
            // Условие может вернуть значения INSTALLDIR и т.д. но они не учитываются
            // Отметка по умолчанию для установщика происходит после вычисления всех атрибутов, поэтому
            // здесь все еще не определено. Дополнительная обработка условий в CheckByDefault
            Dictionary<string, string> conditionTable = db.FetchPairs("Component", "Condition", true);
            {
                // FeatureComponents maps column 1 (Feature_) to column 2 (Component_). A component
                // listed under two features is added to both.
                string sql2 = db.Tables["FeatureComponents"].SqlSelectString;
                using (var view = db.OpenView(sql2))
                {
                    view.Execute();
                    foreach (var rec in view)
                    {
                        using (rec)
                        {
                            string fid   = rec.GetString(1);
                            string compId = rec.GetString(2);

                            // A component contributes its cost when it has no condition, an
                            // undefined one, or one that evaluates true. Components absent from
                            // componentCosts contribute nothing.
                            if (conditionTable.ContainsKey(compId))
                            {
                                var condition = conditionTable[compId];
                                if (condition.IsDefined() && !session.EvaluateCondition(condition))
                                {
                                    continue;   // условие установки компонента не выполнено
                                }
                            }

                            if (componentCosts.ContainsKey(compId))
                            {
                                var cost = componentCosts[compId];
                                if (dict.ContainsKey(fid))
                                    dict[fid].Add(cost);
                                else
                                    dict.Add(fid, new DiskSpace(cost));
                            }
                        }
                    }
                }
            }
        }    
        catch (Exception) {}

        // On any exception, the features costed so far are returned and the rest get no cost.
        return dict;
    }


    ///<summary>Состояние в системе. Только по элементам</summary>
    static void LoadFeaStates(Session session, List<FeatureItem> list)
    {
        try
        {
            // Queries the product registered under the session's ProductCode in the per-machine
            // context.
            ProductInstallation productInst = new ProductInstallation(session.SafeProp("ProductCode", ""), null, UserContexts.Machine);
            foreach (var item in list)
            {
                var prop = productInst.Features.FirstOrDefault(e => e.FeatureName == item.FeaId);
                // A feature the installed product does not report is given InstallState.Default.
                item.SetInstalled(prop != null ? prop.State : InstallState.Default);
            }
        }
        catch (Exception)
        {
        }
    }

    private static int EvaluateFeaLevel(Session session, string featureId, int defValue)
    {
        try
        {
            //Если пришли свойства preselect, то переопределять фичи не нужно
            if (session.IsPreselectedProps())
            {
                return defValue;
            }

            if (session.Database.IsTableNotEmpty("Condition"))
            {
                // A feature may have several Condition rows: the first whose condition is true
                // gives the level.
                using (var view = session.Database.OpenView("SELECT `Condition`, `Level` FROM `Condition` WHERE `Feature_` = ?"))
                {
                    // Binds the feature id to the ? placeholder.
                    view.Execute(new Record(featureId));
                    foreach (var rec in view)
                    {
                        using (rec)
                        {
                            string condition = rec.GetString(1);
                            if (!string.IsNullOrWhiteSpace(condition) && session.EvaluateCondition(condition))
                                return rec.GetInteger(2);
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
        }
        // When there are no Condition rows, no row's condition is true, or an error occurs, the
        // level from the Feature table is kept.
        return defValue;
    }

    #endregion Feature table and cost
}
}
