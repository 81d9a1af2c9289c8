/*
 * Holds one price row for a product under a StypeID: its identifiers, a base Price, ten numbered
 * prices Price1 to Price10, and a Status. Every value is stored as a string, prices included, so
 * any numeric parsing or validation has to happen wherever the values are used. Each property is a
 * plain get/set over its own private field with no checks, so null and empty values pass through
 * unchanged and setting one value never touches another.
 */
using System;

namespace Raldalin.Models.Model
{
    /// <summary>
    /// [Serializable] lets serializers that rely on this attribute persist the private fields, so
    /// renaming a field changes the serialized form.
    /// </summary>
    [Serializable]
    public class StypePrice
    {
        #region Model
        private string _stypeid;
        private string _productid;
        private string _productno;
        /// <summary>
        /// Because prices are strings, comparing or sorting them orders text rather than numbers,
        /// so "10" sorts before "9".
        /// </summary>
        private string _price;
        private string _price1;
        private string _price2;
        private string _price3;
        private string _price4;
        private string _price5;
        private string _price6;
        private string _price7;
        private string _price8;
        private string _price9;
        private string _price10;
        private string _status;
        public string StypeID
        {
            set { _stypeid = value; }
            get { return _stypeid; }
        }
        public string ProductID
        {
            set { _productid = value; }
            get { return _productid; }
        }
        public string ProductNo
        {
            set { _productno = value; }
            get { return _productno; }
        }
        public string Price
        {
            set { _price = value; }
            get { return _price; }
        }
        public string Price1
        {
            set { _price1 = value; }
            get { return _price1; }
        }
        public string Price2
        {
            set { _price2 = value; }
            get { return _price2; }
        }
        public string Price3
        {
            set { _price3 = value; }
            get { return _price3; }
        }
        public string Price4
        {
            set { _price4 = value; }
            get { return _price4; }
        }
        public string Price5
        {
            set { _price5 = value; }
            get { return _price5; }
        }
        public string Price6
        {
            set { _price6 = value; }
            get { return _price6; }
        }
        public string Price7
        {
            set { _price7 = value; }
            get { return _price7; }
        }
        public string Price8
        {
            set { _price8 = value; }
            get { return _price8; }
        }
        public string Price9
        {
            set { _price9 = value; }
            get { return _price9; }
        }
        public string Price10
        {
            set { _price10 = value; }
            get { return _price10; }
        }
        /// <summary>
        /// Status is free text, and nothing here restricts which values it can take.
        /// </summary>
        public string Status
        {
            set { _status = value; }
            get { return _status; }
        }
        #endregion Model

    }
}
