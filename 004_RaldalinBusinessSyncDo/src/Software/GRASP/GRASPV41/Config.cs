

/*
 * Adds no members to Base.BaseConfig; its parameterless constructor only calls the base
 * constructor.
 */
namespace Raldalin.Business.SyncDo.Software.GRASP.GRASPV41
{
    public class Config : Base.BaseConfig
    {
        #region Private Methods

        #endregion

        #region Public Methods
        public Config()
            : base()
        {
        }
        #endregion

    }
}
