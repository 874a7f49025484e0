/*
 * Numbers capture privileges from 0 to 8 in declaration order; the column alignment of the commas
 * has no effect on the values, and inserting a member before BLOOMING_CORRECTION_PRIVELEGE would
 * move it from 8 to 9.
 */
namespace Fenreria.Interfaces.DataSource
{
    public enum CapturePrivileges
    {
        FRAMEBUFFERSIZE_PRIVILEGE                       ,
        FRAMECOMMENT_PRIVILEGE                          ,
        WRITEPROTECT_PRIVILEGE                          ,
        SOURCERATE_PRIVILEGE                            ,
        REFERENCE_PRIVILEGE                             ,
        SUMMINGAVERAGE_RIBBONBAR_PRIVILEGE              ,
        CAMERAOFFSET_RIBBONBAR_PRIVILEGE                ,
        SMEAR_CORRECTION_PRIVELEGE                      ,
        BLOOMING_CORRECTION_PRIVELEGE                   
    }
}
