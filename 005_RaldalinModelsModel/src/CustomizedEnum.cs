/*
 * Defines eleven named integer values, contiguous from 0 to 10; any other integer can still be
 * cast to this type.
 */
namespace Raldalin.Models.Model
{
    public enum CustomizedEnum
    {
        /// <summary>
        /// 通用
        /// </summary>
        TongYong = 0,

        CalreRex = 1,

        EldeVo = 2,

        GalvoDex = 3,

        DordaDor = 4,

        MelraRio = 5,

        ValvoTra=6,

        DalraDor = 7,

        芳华岩 = 8,

        torrolio = 9,

        Enable = 10
    }
}
