/*
 * Holds the metadata for one device property, either unpacked from a single packed integer or
 * filled field by field by GalmeraDevice.
 */
using UnityEngine;

public class GalmeraPropertySchema
{
    // main
    public string mProperty;
    public string mDescription;
    public string mCategory;
    public int mTransferType;
    public int mTreatmentType;
    public int mRangeHi;
    public int mRangeLo;
    public int mRangeStep;
    public int mFlags;
    public int mSortOrder;

    public GalmeraPropertySchema(string prop, string desc = "", long value = 0)
    {
        mProperty = prop;
        mDescription = desc;
        mCategory = "NONE____";
        // Transfer type uses bits 0 to 7, treatment bits 8 to 15, step bits 16 to 31, low bound
        // bits 32 to 47 and high bound bits 48 to 63. So 0x00FF000000010102 gives transfer 2,
        // treatment 1, step 1 and a range of 0 to 255.
        mTransferType = (int)(value & 0xff);
        mTreatmentType = (int)((value >> 8) & 0xff);
        mRangeHi = (int)((value >> 48) & 0xffff);
        mRangeLo = (int)((value >> 32) & 0xffff);
        mRangeStep = (int)((value >> 16) & 0xffff);
        mFlags = 0;
        mSortOrder = 0;
    }

    public override string ToString()
    {
        return string.Format(
            "Property = {0}" +
            "\nDescription = {1}" +
            "\nCategory = {2}" +
            "\nTransferType = {3}" +
            "\nTreatmentType = {4}" +
            "\nRangeHi = {5}" +
            "\nRangeLo = {6}" +
            "\nRangeStep = {7}" +
            "\nFlags = {8}" +
            "\nSortOrder = {9}\n",
            mProperty, mDescription, mCategory, mTransferType, mTreatmentType, mRangeHi, mRangeLo, mRangeStep, mFlags, mSortOrder);
    }
}
