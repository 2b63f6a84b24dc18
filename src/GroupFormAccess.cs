/*
 * Points FormAccess at the group-form database objects: each overridden property returns a
 * BG_Group… table name or the BG_DelGroupFormCaliberCombination name, so FormAccess code that
 * reads these properties works on group forms with no other behaviour changed.
 */
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
    public class GroupFormAccess:FormAccess
    {
        public GroupFormAccess(LoginData objLogin, TransactionWrapper objTrans)
            : base(objLogin, objTrans)
        {

        }

        #region Properties
        /// <summary>
        /// Each returned value is the property name with "Group" inserted before "Form"; for
        /// example, BG_FormOrgan returns "BG_GroupFormOrgan" and BG_DelFormCaliberCombination
        /// returns "BG_DelGroupFormCaliberCombination".
        /// </summary>
        internal override string BG_DelFormCaliberCombination
        {
            get { return "BG_DelGroupFormCaliberCombination"; }
        }

        internal override string BG_Form
        {
            get { return "BG_GroupForm"; }
        }

        internal override string BG_FormCaliber
        {
           get { return "BG_GroupFormCaliber"; }
        }

        internal override string BG_FormCaliberColumn
        {
            get { return "BG_GroupFormCaliberColumn"; }
        }

        internal override string BG_FormCoordinateConstitute
        {
            get { return "BG_GroupFormCoordinateConstitute"; }
        }

        internal override string BG_FormInputCaliber
        {
            get { return "BG_GroupFormInputCaliber"; }
        }

        internal override string BG_FormItemTarget
        {
            get { return "BG_GroupFormItemTarget"; }
        }

        internal override string BG_FormItemTargetGroup
        {
            get { return "BG_GroupFormItemTargetGroup"; }
        }
        internal override string BG_FormHypothesis
        {
            get { return "BG_GroupFormHypothesis"; }
        }
        internal override string BG_FormOrgan
        {
            get { return "BG_GroupFormOrgan"; }
        }


        #endregion
 
    }
}
