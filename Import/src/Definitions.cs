/*
 * Shared angle constants in radians: a full turn, three quarters of a turn, and a quarter turn.
 */
namespace Import
{
  /** Definitions used for shared storage **/
  public static class Definitions
  {
    public const double TWO_PI = System.Math.PI * 2.0;
    public const double THREE_OVER_TWO_PI = 3.0 * System.Math.PI / 2.0;
    public const double HALF_PI = System.Math.PI / 2.0;
  }
}
