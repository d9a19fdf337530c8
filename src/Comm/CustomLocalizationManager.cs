/*
 * Supplies Telerik control text from TwResource for a fixed set of grid and card view filter keys.
 * Any other key falls back to the base LocalizationManager, so only the filter captions listed
 * here are replaced.
 */
using ZenviTo.Localization;
using Telerik.Windows.Controls;

namespace ZenviTo.Comm
{
    public class CustomLocalizationManager : LocalizationManager
    {
        /// <summary>
        /// The string switch compares keys exactly and case-sensitively. A key that differs only in
        /// case goes to the default branch and keeps the built-in text.
        /// </summary>
        public override string GetStringOverride(string key)
        {
            switch (key)
            {
                case "GridViewFilterSelectAll":
                    return TwResource.GridViewFilterSelectAll;

                // The card view and grid view clear-filter keys share one resource, so editing
                // that resource changes both captions together.
                case "CardViewClearFilter":
                case "GridViewClearFilter":
                    return TwResource.GridViewClearFilter;

                case "GridViewFilterIsLessThan":
                    return TwResource.GridViewFilterIsLessThan;

                case "GridViewFilterIsLessThanOrEqualTo":
                    return TwResource.GridViewFilterIsLessThanOrEqualTo;

                // The card view null-filter key has its own resource, separate from the grid view
                // null-filter key further down. Each must be edited on its own.
                case "CardViewFilterIsNull":
                    return TwResource.CardViewFilterIsNull;

                case "GridViewFilter":
                    return TwResource.GridViewFilter;

                 case "GridViewFilterIsEqualTo":
                    return TwResource.GridViewFilterIsEqualTo;

                 case "GridViewFilterIsEmpty":
                    return TwResource.GridViewFilterIsEmpty;

                 case "GridViewFilterIsNotEqualTo":
                    return TwResource.GridViewFilterIsNotEqualTo;

                 case "GridViewFilterStartsWith":
                    return TwResource.GridViewFilterStartsWith;

                 case "GridViewFilterEndsWith":
                    return TwResource.GridViewFilterEndsWith;

                 case "GridViewFilterShowRowsWithValueThat":
                    return TwResource.GridViewFilterShowRowsWithValueThat;

                 case "GridViewFilterContains":
                    return TwResource.GridViewFilterContains;

                 case "GridViewFilterDoesNotContain":
                    return TwResource.GridViewFilterDoesNotContain;

                 case "GridViewFilterIsNotContainedIn":
                    return TwResource.GridViewFilterIsNotContainedIn;

                 case "GridViewFilterIsContainedIn":
                    return TwResource.GridViewFilterIsContainedIn;

                 case "GridViewFilterIsGreaterThan":
                    return TwResource.GridViewFilterIsGreaterThan;

                 case "GridViewFilterIsGreaterThanOrEqualTo":
                    return TwResource.GridViewFilterIsGreaterThanOrEqualTo;

                 case "GridViewFilterMatchCase":
                    return TwResource.GridViewFilterMatchCase;

                 case "GridViewFilterIsNotNull":
                    return TwResource.GridViewFilterIsNotNull;

                 case "GridViewFilterIsNotEmpty":
                    return TwResource.GridViewFilterIsNotEmpty;

                 case "GridViewFilterIsNull":
                    return TwResource.GridViewFilterIsNull;

                 case "GridViewFilterOr":
                    return TwResource.GridViewFilterOr;

                 case "GridViewFilterAnd":
                    return TwResource.GridViewFilterAnd;

                // Keys not listed here, including other card view keys, return the base manager's
                // text. A newly needed caption stays untranslated until its key gets a case above.
                default:
                    return base.GetStringOverride(key);
            }
        }
    }
}
