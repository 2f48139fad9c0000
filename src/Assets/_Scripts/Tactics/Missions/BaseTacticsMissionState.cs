/*
 * Empty base for each mission's saved state. The XmlInclude list lets XmlSerializer write and read
 * each derived state through a base-typed reference, so a new mission state type has to be listed
 * here to be serialized.
 */
using System.Xml.Serialization;

[XmlInclude(typeof(AirportMissionState))]
[XmlInclude(typeof(BigRiftMissionState))]
[XmlInclude(typeof(BookStoreMissionState))]
[XmlInclude(typeof(CasinoMissionState))]
[XmlInclude(typeof(ConstructionSiteMissionState))]
[XmlInclude(typeof(FinalMissionState))]
[XmlInclude(typeof(EstateMissionState))]
[XmlInclude(typeof(MinesMissionState))]
[XmlInclude(typeof(PhotoStudioMissionState))]
[XmlInclude(typeof(PhotoStudioSnowyMissionState))]
[XmlInclude(typeof(RailwayMissionState))]
[XmlInclude(typeof(MallMissionState))]
[XmlInclude(typeof(TrailerParkMissionState))]
[XmlInclude(typeof(BankMissionState))]
[XmlInclude(typeof(TestSceneMissionState))]
public class BaseTacticsMissionState
{
}
