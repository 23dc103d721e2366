/*
 * Abstract base that holds the Pack passed at construction as a read-only property.
 */
using Ixrelio.Common.Model;

abstract class PackBase {
    public Pack Pack { get; }
    protected PackBase(Pack pack) {
        Pack = pack;
    }
}
