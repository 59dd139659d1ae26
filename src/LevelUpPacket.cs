/*
 * Carries a reached level number with a message describing its bonus.
 */
using UnityEngine;

public struct LevelUpPacket {
  public uint level;
  public string bonusMsg;

  public LevelUpPacket(uint level, string bonusMsg) {
    this.level = level;
    this.bonusMsg = bonusMsg;
  }
}
