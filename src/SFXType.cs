/// <summary>
/// Sound effect identifiers; NONE is -1 and the rest count up from zero in declared order.
/// </summary>
public enum SFXType
{
    NONE = -1,

    animalAttack = 0,
    animalJump,
    animalLand,
    animalSwitchCougar,
    animalSwitchFly,
    animalSwitchFox,
    animalSwitchRat,
    animalSwitchSeed,
    burrowFly,
    buttonWood,
    death,
    foodWebArrow,
    foodWebGlow,
    hitSpikes,
    hitWall,
    panelOpen,
    playerAttack,
    playerJump,
    playerLand,
    seedPlantAndTreeGrow
}
