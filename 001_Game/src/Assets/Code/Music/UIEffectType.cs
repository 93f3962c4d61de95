/*
 * Names the interface and simulation sound effects in numbered blocks: button and speed cues; a
 * start, four snap steps and an end for construction, each utility line and the bulldozer; dialog
 * and removal cues; the Ada panel, contracts and campaigns; and clicks on each kind of unit.
 */
using UnityEngine;


namespace Assets.Code.Music
{
  public enum UIEffectType
  {
    None = 0,
    ButtonClick,
    PanelRollout,
    SpeedPause,
    SpeedUnpause,
    SpeedNormal,
    SpeedHigh,
    Purchase,
    ButtonClickBulldozer,
    ButtonClickRenovate,

    // sim play

    ConstructionStart = 10,
    ConstructionSnap1,
    ConstructionSnap2,
    ConstructionSnap3,
    ConstructionSnap4,
    ConstructionEnd,

    AddPowerStart = 20,
    AddPowerSnap1,
    AddPowerSnap2,
    AddPowerSnap3,
    AddPowerSnap4,
    AddPowerEnd,

    AddPhoneStart = 26,
    AddPhoneSnap1,
    AddPhoneSnap2,
    AddPhoneSnap3,
    AddPhoneSnap4,
    AddPhoneEnd,

    AddCableStart = 32,
    AddCableSnap1,
    AddCableSnap2,
    AddCableSnap3,
    AddCableSnap4,
    AddCableEnd,

    AddWaterStart = 38,
    AddWaterSnap1,
    AddWaterSnap2,
    AddWaterSnap3,
    AddWaterSnap4,
    AddWaterEnd,

    AddGasStart = 44,
    AddGasSnap1,
    AddGasSnap2,
    AddGasSnap3,
    AddGasSnap4,
    AddGasEnd,

    BulldozerStart = 50,
    BulldozerSnap1,
    BulldozerSnap2,
    BulldozerSnap3,
    BulldozerSnap4,
    BulldozerEnd,

    DialogOpen = 60,
    DialogClose,
    CantBuildHere,
    MoveOut,
    GetPaid,

    DestroyDeleteMajor1 = 70,
    DestroyDeleteMajor2,
    DestroyDeleteMajor3,

    DestroyDeleteMinor1,
    DestroyDeleteMinor2,
    DestroyDeleteMinor3,

    // ui
    AdaOpen = 100,
    AdaPrint,

    ContractSigned = 105,
    ContractComplete,
    MediaCampaignStarted,
    ConsultantUpgradeGained,

    /// <summary>
    /// UnitClickOffice1 and UnitClickOffice2 have no explicit value, so they follow
    /// UnitClickClosetGas and take 150 and 151.
    /// </summary>
    UnitClickClosetGeneric = 144,
    UnitClickClosetPower,
    UnitClickClosetPhone,
    UnitClickClosetCable,
    UnitClickClosetWater,
    UnitClickClosetGas,

    UnitClickOffice1,
    UnitClickOffice2,

    UnitClickResidence1 = 155,
    UnitClickResidence2,

    UnitClickRetail1 = 160,
    UnitClickRetail2,

    UnitClickRestaurant1 = 165,
    UnitClickRestaurant2,

    UnitClickService1 = 170,
    UnitClickService2,

    UnitClickArt = 175,
    UnitClickGarbage,
    UnitClickLoadingDock,
    UnitClickTrainStation,
    UnitClickElevator
  }
}
