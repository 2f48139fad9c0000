public enum GenderTypes
{
    Male,
    Female
}
