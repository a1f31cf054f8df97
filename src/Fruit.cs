/*
 * Marker with no members; the manager finds fruit by this type.
 */
using Mirror;

public class Fruit : NetworkBehaviour
{
}
