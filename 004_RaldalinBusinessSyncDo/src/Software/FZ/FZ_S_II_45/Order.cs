/*
 * Reuses the base FZ order behavior unchanged, adding no members of its own.
 */
namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_45
{
   public class Order : Software.FZ.Base.BaseOrder
    {

    }
}
