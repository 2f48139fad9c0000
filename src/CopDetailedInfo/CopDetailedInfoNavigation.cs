/*
 * Lists every employee as a navigation entry, split into cops assigned to the current tactics and
 * reserve cops, and keeps one of them selected. Initialize rebuilds both groups from the two
 * templates and reuses entries kept in pools. NextCop and PreviousCop step through the assigned
 * group and then the reserve group and wrap around, telling CopDetailedInfoWindow to switch cops.
 * Update refreshes the selection when the selected cop's item count changes and reads the next and
 * previous keys while the window has focus.
 */
using System.Collections.Generic;

using UnityEngine;

public class CopDetailedInfoNavigation : MonoBehaviour
{
    [SerializeField]
    private InventoryNavigationItem AssignedCopItemTemplate;
    [SerializeField]
    private GameObject AssignedCopRoot;

    [SerializeField]
    private InventoryNavigationItem ReserveCopItemTemplate;
    [SerializeField]
    private GameObject ReserveCopRoot;

    [SerializeField]
    private Color WithItemColor = Color.black;
    [SerializeField]
    private Color WithoutItemColor = Color.gray;
    [SerializeField]
    private Color SelectedWithItemColor = Color.black;
    [SerializeField]
    private Color SelectedWithoutItemColor = Color.gray;

    private List<Employee> assignedCops = new List<Employee>();
    private List<Employee> reserveCops = new List<Employee>();

    private List<InventoryNavigationItem> assignedItems = new List<InventoryNavigationItem>();
    private List<InventoryNavigationItem> reserveItems = new List<InventoryNavigationItem>();

    /// <summary>
    /// Entries hidden by ClearAll wait here for reuse, one pool for each template.
    /// </summary>
    private List<InventoryNavigationItem> pool = new List<InventoryNavigationItem>();
    private List<InventoryNavigationItem> reservePool = new List<InventoryNavigationItem>();

    private Employee selectedCop;
    /// <summary>
    /// The selected cop's item count at the last selection update, compared in Update.
    /// </summary>
    private int previousNumItems = 0;

    public void Initialize(Employee selectedCop)
    {
        ClearAll();

        // After sorting, employees are added from the highest index down, and each group lists
        // them in that order.
        GameManager.State.Employees.Employees.Sort();

        for (int i = GameManager.State.Employees.Count - 1; i >= 0; --i)
        {
            AddCop(GameManager.State.Employees[i]);
        }

        // A group with no cops is hidden entirely.
        AssignedCopRoot.SetActive(assignedCops.Count > 0);
        ReserveCopRoot.SetActive(reserveCops.Count > 0);

        UpdateSelectedCop(selectedCop);
    }

    public void NextCop()
    {
        // The order is assigned 0 to n-1, then reserve 0 to m-1, then assigned 0 again; with two
        // assigned and one reserve, assigned[1] goes to reserve[0], then to assigned[0]. A cop in
        // neither list changes nothing.
        for (int i = 0; i < assignedCops.Count; ++i)
        {
            if (assignedCops[i] == selectedCop)
            {
                if (i < assignedItems.Count - 1)
                {
                    UpdateSelectedCop(assignedCops[i + 1], true);
                }
                else
                {
                    if (reserveCops.Count > 0)
                    {
                        UpdateSelectedCop(reserveCops[0], true);
                    }
                    else
                    {
                        // Loop back around.
                        UpdateSelectedCop(assignedCops[0], true);
                    }
                }
                return;
            }
        }

        for (int i = 0; i < reserveCops.Count; ++i)
        {
            if (reserveCops[i] == selectedCop)
            {
                if (i < reserveCops.Count - 1)
                {
                    UpdateSelectedCop(reserveCops[i + 1], true);
                }
                else
                {
                    if (assignedCops.Count > 0)
                    {
                        UpdateSelectedCop(assignedCops[0], true);
                    }
                    else
                    {
                        // Loop back around.
                        UpdateSelectedCop(reserveCops[0], true);
                    }
                }
                return;
            }
        }
    }

    public void PreviousCop()
    {
        // Mirrors NextCop: it walks backwards and wraps from the first assigned cop to the last
        // reserve cop.
        for (int i = reserveCops.Count - 1; i >= 0; --i)
        {
            if (reserveCops[i] == selectedCop)
            {
                if (i > 0)
                {
                    UpdateSelectedCop(reserveCops[i - 1], true);
                }
                else
                {
                    if (assignedCops.Count > 0)
                    {
                        UpdateSelectedCop(assignedCops[assignedCops.Count - 1], true);
                    }
                    else
                    {
                        // Loop back around.
                        UpdateSelectedCop(reserveCops[reserveCops.Count - 1], true);
                    }
                }
                return;
            }
        }

        for (int i = assignedCops.Count - 1; i >= 0; --i)
        {
            if (assignedCops[i] == selectedCop)
            {
                if (i > 0)
                {
                    UpdateSelectedCop(assignedCops[i - 1], true);
                }
                else
                {
                    if (reserveCops.Count > 0)
                    {
                        UpdateSelectedCop(reserveCops[reserveCops.Count - 1], true);
                    }
                    else
                    {
                        // Loop back around.
                        UpdateSelectedCop(assignedCops[assignedCops.Count - 1], true);
                    }
                }
                return;
            }
        }
    }

    void Update()
    {
        // Only a change in item count is detected; the selection is applied again without
        // switching the window, and the new count is stored.
        if (selectedCop != null && previousNumItems != selectedCop.Items.Count)
        {
            UpdateSelectedCop(selectedCop);
        }

        if (BaseWindowSingleton<CopDetailedInfoWindow>.Instance.HasFocus)
        {
            // If both keys are down in the same frame, only NextCop runs.
            if (TacticsInputManager.NextCopKey)
            {
                NextCop();
            }
            else if (TacticsInputManager.PreviousCopKey)
            {
                PreviousCop();
            }
        }
    }

    /// <summary>
    /// Needs a non-null cop, since its Items count is read at the end; the entry lists run in step
    /// with the cop lists because AddCop adds to both together.
    /// </summary>
    private void UpdateSelectedCop(Employee selectedCop, bool updateWindow = false)
    {
        this.selectedCop = selectedCop;

        for (int i = 0; i < assignedCops.Count; ++i)
        {
            assignedItems[i].IsSelected = (assignedCops[i] == selectedCop);
        }

        for (int i = 0; i < reserveCops.Count; ++i)
        {
            reserveItems[i].IsSelected = (reserveCops[i] == selectedCop);
        }

        // Only user-driven changes switch the window; Initialize and the item-count refresh pass
        // false.
        if (updateWindow)
        {
            BaseWindowSingleton<CopDetailedInfoWindow>.Instance.SwitchToCop(selectedCop);
        }

        previousNumItems = selectedCop.Items.Count;
    }

    private void AddCop(Employee cop)
    {
        // Membership in the current tactics cops decides the group.
        if (GameManager.State.Tactics.Cops.Contains(cop))
        {
            assignedCops.Add(cop);
            var item = AddItem(AssignedCopItemTemplate, cop);
            assignedItems.Add(item);
        }
        else
        {
            reserveCops.Add(cop);
            var item = AddItem(ReserveCopItemTemplate, cop);
            reserveItems.Add(item);
        }
    }

    private InventoryNavigationItem AddItem(InventoryNavigationItem template, Employee cop)
    {
        // A null result is taken as an empty pool and a new instance is made; each entry goes
        // under the template's parent as the last child, so the display order matches the add
        // order.
        var instance = (template == AssignedCopItemTemplate ? pool : reservePool).PopItem();
        if (instance == null)
        {
            instance = Instantiate(template, template.transform.parent);
        }
        else
        {
            instance.transform.SetParent(template.transform.parent);
        }
        // Clicking the entry selects this cop and switches the window to them.
        instance.Initialize(cop, () => UpdateSelectedCop(cop, true));
        instance.transform.SetAsLastSibling();
        instance.gameObject.SetActive(true);
        return instance;
    }

    private void ClearAll()
    {
        // The templates share a parent with the entries and stay hidden; current entries are
        // hidden and moved to their pools.
        AssignedCopItemTemplate.gameObject.SetActive(false);
        ReserveCopItemTemplate.gameObject.SetActive(false);
        
        assignedCops.Clear();
        reserveCops.Clear();

        foreach (var item in assignedItems)
        {
            item.gameObject.SetActive(false);
        }
        pool.AddRange(assignedItems);
        assignedItems.Clear();

        foreach (var item in reserveItems)
        {
            item.gameObject.SetActive(false);
        }
        reservePool.AddRange(reserveItems);
        reserveItems.Clear();
    }
}
