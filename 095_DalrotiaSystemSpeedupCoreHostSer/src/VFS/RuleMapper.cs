/*
 * Parses semicolon-separated mapping lines and uses them to rename a rule's category, subcategory
 * and app title. Create accepts only lines with at least seven columns, an "n" in column 6, and at
 * least one non-empty value among the first six. Apply first checks the rule against the old
 * values, where an empty or "*" value matches anything. It then overwrites each field whose new
 * value is neither empty nor "*", after replacing placeholders with the rule's current values.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.VFS
{
    public class RuleMapper : IRuleMapper
   {
      /// <summary>
      /// True when any of the first six columns is non-empty. A line whose columns are all empty
      /// would otherwise match every rule and change nothing.
      /// </summary>
      private bool ValidMappingRule(string[] rule)
      {
         return rule[0] != ""
                || rule[1] != ""
                || rule[2] != ""
                || rule[3] != ""
                || rule[4] != ""
                || rule[5] != ""
         ;
      }

      public IMappingRule Create(string line)
      {
         var values = line.Split(';');
         //12.1 update
         //CategoryId;Sub-Category;AppTitle;CategoryId new;Sub-Category new;AppTitle new;Active;sentlocal
         //    0;   1;       2;          3;             4;            5;     6

         if (values.Length < 7)
            return null;

         // Case-insensitive, so "N" is accepted too; any other value in column 6 drops the line.
         if (string.Compare(values[6], "n", true, CultureInfo.InvariantCulture) != 0) //value is not 'n'
            return null;

         //trac #63690, when using an empty newvalues, e.g. my.ini not found on windows 8
         //the mapping rule must be invalid
         if (!ValidMappingRule(values))
            return null;

         return new MappingRule
         {
            OldCategory = values[0],
            OldSubCategory = values[1],
            OldAppTitle = values[2],
            NewCategory = values[3],
            NewSubCategory = values[4],
            NewAppTitle = values[5]
         };
      }

      private bool ValidValue(string value)
      {
         return value != "" && value != "*";
      }

      /// <summary>
      /// An empty or "*" value on either side counts as a match; otherwise the two values are
      /// compared without regard to case.
      /// </summary>
      private bool MatchValue(string value1, string value2)
      {
         return !ValidValue(value1) || !ValidValue(value2) || value1.Equals(value2, StringComparison.InvariantCultureIgnoreCase);
      }

      private bool IsMatchingMappingRule(IRule rule, IMappingRule mappingRule)
      {
         return MatchValue(mappingRule.OldCategory, rule.Category) && MatchValue(mappingRule.OldSubCategory, rule.SubCategory) && MatchValue(mappingRule.OldAppTitle, rule.AppTitle);
      }

      /// <summary>
      /// Placeholders are replaced case-insensitively with the rule's values at the time of the
      /// call.
      /// </summary>
      private string ResolveValue(string value, IRule rule)
      {
         var newValue = value;

         //a value can contain variables like %categorylid%, %apptitle% etc.
         var lowerNewValue = newValue.ToLower();
         if (lowerNewValue.Contains("%categorylid%"))
            newValue = Regex.Replace(newValue, "%categorylid%", rule.Category, RegexOptions.IgnoreCase);
         if (lowerNewValue.Contains("%subcategorylid%"))
            newValue = Regex.Replace(newValue, "%subcategorylid%", rule.SubCategory, RegexOptions.IgnoreCase); 
         if (lowerNewValue.Contains("%apptitle%"))
            newValue = Regex.Replace(newValue, "%apptitle%", rule.AppTitle, RegexOptions.IgnoreCase); 
         return newValue;
      }

       /// <summary>
       /// Fields are updated in order, so later fields see earlier changes. Example: a new category
       /// A and a new subcategory "%categorylid%_x" give a subcategory of A_x.
       /// </summary>
       private void ApplyMappingRule(IRule rule, IMappingRule mappingRule)
      {
         if (ValidValue(mappingRule.NewCategory))
            rule.Category = ResolveValue(mappingRule.NewCategory, rule);
         if (ValidValue(mappingRule.NewSubCategory))
            rule.SubCategory = ResolveValue(mappingRule.NewSubCategory, rule);
         if (ValidValue(mappingRule.NewAppTitle))
            rule.AppTitle = ResolveValue(mappingRule.NewAppTitle, rule);
      }

      public void Apply(IRule rule, IMappingRule mappingRule)
      {
         if (IsMatchingMappingRule(rule, mappingRule))
            ApplyMappingRule(rule, mappingRule);
      }
   }
}
