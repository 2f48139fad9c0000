/// <summary>
/// None is -1 and Bank is 0, so PhotoStudio is 1; PhotoStudioSnowy is 13, the highest value, above
/// FinalMission at 12.
/// </summary>
public enum RiptonMapLocations
{
    None = -1,
    Bank,
    PhotoStudio,
    PhotoStudioSnowy = 13,
    Railways = 2,
    Estate = 3,
    BigRift = 4,
    Airport = 5,
    BookStore = 6,
    ConstructionSite = 7,
    Mines = 8,
    Mall = 9,
    TrailerPark = 10,
    Casino = 11,
    FinalMission = 12
}
