/*
 * Concrete PackBase that only passes its Pack to the base constructor.
 */
using Ixrelio.Common.Model;

class PackItem : PackBase {
    public PackItem(Pack pack) : base(pack) { }
}
