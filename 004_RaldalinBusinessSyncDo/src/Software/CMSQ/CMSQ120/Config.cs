/*
 * Defines a class that only inherits Base.BaseConfig and adds an empty public constructor.
 */
namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQ120
{
    public class Config : Base.BaseConfig
    {
        public Config() { }


    }
}
