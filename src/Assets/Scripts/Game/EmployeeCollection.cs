/*
 * Keeps the player's roster of cops and moves them between four groups over the campaign: active,
 * kidnapped, dead and left. Active and kidnapped cops are held as Employee objects, while dead and
 * departed ones survive only as ids. String lookups over the first two groups go through an id
 * dictionary that is rebuilt lazily. InitializeNewGame fills the roster at the start,
 * BringInTacticsCops merges a mission's results back in, and DoCopManagement hires or drops cops
 * by street cred. Through Contains, new hires skip any id that is already active, kidnapped, dead
 * or gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Assertions;

[Serializable]
public class EmployeeCollection
{
    public List<Employee> Employees { get; set; } = new List<Employee>();
    public List<string> DeadEmployeesIds { get; set; } = new List<string>();
    public List<string> LeftEmployeesIds { get; set; } = new List<string>();
    public List<Employee> KidnappedEmployees { get;  set; } = new List<Employee>();
    private const int MinCops = 1;
    private const int MaxCops = 10;
    /// <summary>
    /// Id cache over both Employees and KidnappedEmployees; some methods write it directly, others
    /// leave it stale for the string indexer to rebuild.
    /// </summary>
    private Dictionary<string, Employee> employeeDic = new Dictionary<string, Employee>();

    public Employee this[string id]
    {
        get
        {
            // Staleness is judged by size alone: removals shrink the lists and force a rebuild,
            // while KidnapEmployees keeps the combined count and the cached object stays correct.
            // If two employees share an Id, the dictionary stays smaller and is rebuilt on every
            // lookup.
            if (employeeDic.Count != Employees.Count + KidnappedEmployees.Count)
            {
                InitializeDic();
            }
            Employee employee;
            // An unknown id leaves employee null, so the indexer returns null instead of throwing,
            // which Contains depends on.
            employeeDic.TryGetValue(id, out employee);
            return employee;
        }
    }

    private void InitializeDic()
    {
        employeeDic.Clear();
        foreach (var employee in Employees)
        {
            employeeDic[employee.Id] = employee;
        }
        foreach (var employee in KidnappedEmployees)
        {
            employeeDic[employee.Id] = employee;
        }
    }

    public Employee this[int index] => Employees[index];

    public int Count => Employees.Count;

    /// <summary>
    /// Highest-XP active cop; ties keep the earlier one because the test is strictly greater, e.g.
    /// XP 1200, 3000, 3000 picks the second. Null when the roster is empty.
    /// </summary>
    public Employee BestCop
    {
        get
        {
            if (Employees.Count == 0)
            {
                return null;
            }
            Employee bestCop = null;
            for (int i = 0; i < Employees.Count; i++)
            {
                Employee e = Employees[i];
                if (bestCop == null || e.Stats.XP > bestCop.Stats.XP)
                {
                    bestCop = e;
                }
            }
            return bestCop;
        }
    }

    public void OnDeserialization()
    {
        foreach (Employee employee in Employees)
        {
            employee.OnDeserialization();
        }
        foreach (Employee employee in KidnappedEmployees)
        {
            employee.OnDeserialization();
        }
    }

    public void InitializeNewGame()
    {
        // Takes Tutorial and Initial presets in database order and stops once MaxCops (10) are
        // present.
        foreach (EmployeeData data in EmployeeDatabase.Instance.Items)
        {
            if (data.Preset == EmployeePresets.Tutorial || data.Preset == EmployeePresets.Initial)
            {
                Employee item = new Employee(data.Id);
                Employees.Add(item);
                if (Employees.Count >= MaxCops)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Tactics copies replace roster entries with the same Id, so their stats, injuries and deaths
    /// carry over; a tactics cop whose Id is not in Employees is not added.
    /// </summary>
    public void BringInTacticsCops(List<Employee> tacticsCops)
    {
        // Set stats for the missing cops
        foreach (Employee employee in Employees)
        {
            if (!tacticsCops.Contains(employee))
            {
                employee.Stats.IsTired = false;
                employee.Injured = false;
            }
        }
        // Get their items and tire them out
        foreach (Employee tacticsCop in tacticsCops)
        {
            // Don't move the items of the dead cops as they're already dropped
            if (!tacticsCop.IsDead || tacticsCop.IsInSafeZone)
            {
                tacticsCop.Items.MoveAllBasicItemsToAnother(GameManager.State.Inventory.Items);
            }
            // Day 0 tires nobody, and invincible cops stay fresh.
            if (GameManager.State.Day > 0 && !tacticsCop.IsInvincible)
            {
                tacticsCop.Stats.IsTired = true;
            }
            tacticsCop.IsInSafeZone = false;
        }
        // Assign the states of the cops in tactics mode to the cops in the regular game state
        foreach (Employee tacticsCop in tacticsCops)
        {
            for (int i = 0; i < Employees.Count; i++)
            {
                string id = Employees[i].Id;
                if (id == tacticsCop.Id)
                {
                    // The cache is written here because swapping objects leaves the counts equal,
                    // so the indexer would not rebuild on its own.
                    Employees[i] = tacticsCop;
                    employeeDic[id] = tacticsCop;
                    break;
                }
            }
        }
        // Remove dead cops from the list
        for (int i = 0; i < Employees.Count; i++)
        {
            Employee e = Employees[i];
            if (e.IsDead)
            {
                // i-- rechecks the slot the next entry shifted into; without it a second adjacent
                // dead cop would be skipped.
                Employees.RemoveAt(i);
                DeadEmployeesIds.Add(e.Id);
                i--;
            }
        }
    }

    public void KidnapEmployees(Employee e)
    {
        Employees.Remove(e);
        KidnappedEmployees.Add(e);
    }

    public void SaveKidnapped(int index)
    {
        // Index 0 is read after the chosen cop is taken out, so at least two kidnapped entries are
        // needed; that first remaining entry is killed and recorded dead, and Clear drops any
        // others without recording them.
        Employee e = KidnappedEmployees.PopItemAt(index);
        Employee epstein = KidnappedEmployees[0];
        KidnappedEmployees.Clear();
        if(!e.IsInvincible)
        {
            e.Stats.IsTired = true;
        }
        Employees.Add(e);
        epstein.Kill();
        DeadEmployeesIds.Add(epstein.Id);
    }

    public Employee GetFirstInjured()
    {
        foreach(var e in Employees)
        {
            if(e.Injured)
            {
                return e;
            }
        }
        return null;
    }

    public void DoCopManagement(List<Employee> copsToLeave, List<Employee> copsToJoin)
    {
        // Rebuilt first so Contains in GetNewCops sees the current roster.
        InitializeDic();
        List<EmployeeData> newCops = GetNewCops();
        if (GameManager.State.StreetCred >= 1)
        {
            // One place stays free while someone is kidnapped, so hiring stops at 9.
            int max = KidnappedEmployees.Count > 0 ? (MaxCops - 1) : MaxCops;
            while (Count < max && newCops.Count > 0)
            {
                copsToJoin.Add(HireCop(newCops.PopRandomItem().Id));
            }
        }
        else if (GameManager.State.StreetCred <= -9)
        {
            // Cred of -9 or lower drops up to two random cops and -8 to -6 drops one, each drop
            // needing at least two cops; e.g. cred -10 with 2 cops loses one, then the second
            // check fails.
            if (Count > 1)
            {
                copsToLeave.Add(MakeRandomCopLeave());
            }
            if (Count > 1)
            {
                copsToLeave.Add(MakeRandomCopLeave());
            }
        }
        else if (GameManager.State.StreetCred <= -6)
        {
            if (Count > 1)
            {
                copsToLeave.Add(MakeRandomCopLeave());
            }
        }
        // After an Estate mission the roster is topped up to 3, whatever the street cred.
        if (GameManager.State.CompletedMissions.LastItem() == RiptonMapLocations.Estate)
        {
            while (Count < 3 && newCops.Count > 0)
            {
                copsToJoin.Add(HireCop(newCops.PopRandomItem().Id));
            }
        }

        // HireCop returns null for a null id; such entries are stripped here.
        copsToJoin.RemoveAll(e => e == null);
    }

    /// <summary>
    /// Only logs and changes nothing; an id held twice in Employees is logged once per copy.
    /// </summary>
    public void CheckForDuplicateCops()
    {
        foreach (Employee cop in Employees)
        {
            // Find duplicate in the Employees list
            if (Employees.FindAll(c => c.Id == cop.Id).Count > 1)
            {
                UnityEngine.Debug.LogError("Duplicate cop found: " + cop.FullName);
            }
            // Find duplicate in the KidnappedEmployees list
            if (KidnappedEmployees.Find(c => c.Id == cop.Id) != null)
            {
                UnityEngine.Debug.LogError("Duplicate cop found in the kidnapped list: " + cop.FullName);
            }
            // Find duplicate in the DeadEmployeesIds list
            if (DeadEmployeesIds.Contains(cop.Id))
            {
                UnityEngine.Debug.LogError("Duplicate cop found in the dead list: " + cop.FullName);
            }
            // Find duplicate in the LeftEmployeesIds list
            if (LeftEmployeesIds.Contains(cop.Id))
            {
                UnityEngine.Debug.LogError("Duplicate cop found in the leave list: " + cop.FullName);
            }
        }
    }

    /// <summary>
    /// Candidates are the Replacement preset plus the presets that completed missions unlock, minus
    /// any id Contains already knows.
    /// </summary>
    private List<EmployeeData> GetNewCops()
    {
        List<EmployeeData> newCops = new List<EmployeeData>();
        EmployeeDatabase.Instance.GetCopsForPreset(EmployeePresets.Replacement, newCops);
        if (GameManager.State.CompletedMissions.Contains(RiptonMapLocations.Estate))
        {
            EmployeeDatabase.Instance.GetCopsForPreset(EmployeePresets.AfterEstate, newCops);
        }
        if (GameManager.State.CompletedMissions.Contains(RiptonMapLocations.Mines))
        {
            EmployeeDatabase.Instance.GetCopsForPreset(EmployeePresets.AfterMines, newCops);
        }
        if (GameManager.State.CompletedMissions.Contains(RiptonMapLocations.Mall))
        {
            EmployeeDatabase.Instance.GetCopsForPreset(EmployeePresets.AfterMall, newCops);
        }
        // Validation
        for (int i = 0; i < newCops.Count; i++)
        { 
            // Ensure there are no duplicates
            EmployeeData cop = newCops[i];
            if (Contains(cop.Id))
            {
                newCops.RemoveAt(i);
                i--;
            }
        }
        return newCops;
    }

    private Employee HireCop(string id)
    {
        if(id == null)
        {
            return null;
        }
        Employee e = new Employee(id);
        Employees.Add(e);
        employeeDic[id] = e;
        return e;
    }

    private Employee MakeRandomCopLeave()
    {
        // The cache is left alone; the smaller Employees count triggers a rebuild on the next
        // string lookup.
        Employee e = Employees.PopRandomItem();
        LeftEmployeesIds.Add(e.Id);
        return e;
    }
    public void LetTheCopsLeave()
    {
        for (int i = 0; i < Employees.Count; i++)
        {
            if (Employees[i].WantsToLeave)
            {
                LeftEmployeesIds.Add(Employees[i].Id);
                Employees.RemoveAt(i);
                i--;
            }
        }
    }

    public bool Contains(string id)
    {
        return this[id] != null || DeadEmployeesIds.Contains(id) || LeftEmployeesIds.Contains(id);
    }
}
