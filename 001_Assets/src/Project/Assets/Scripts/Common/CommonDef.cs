/*
 * Declares -1 as the sentinel value for an invalid entity.
 */
namespace ZENLANIX {
public class CommonDef {
  const int InvalidEntity = -1;
}

}
