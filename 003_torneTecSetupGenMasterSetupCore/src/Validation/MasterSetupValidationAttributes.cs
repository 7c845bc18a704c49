/*
 * Groups custom DataAnnotations attributes as nested classes; the outer class holds no state. Each
 * attribute decides from the property value alone, except IsCompatibilityMatch, which also reads
 * the DvdConfigCompatibility app setting. Most of them cast the value directly to string or int,
 * so a value of another type throws, except where a try/catch turns that into false.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using torneTec.SetupGen.MasterSetup.Core.Entities;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.MasterSetup.Core.Validation
{
  public class MasterSetupValidationAttributes
  {
    public MasterSetupValidationAttributes()
    {
      // DefaultConstructor
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class IsGuid : ValidationAttribute
    {
      /// <summary>
      /// The braces are optional and independent of each other, so "{…}", "…" and "{…" all match;
      /// the hyphens are required.
      /// </summary>
      private static Regex isGuid = new Regex(@"^(\{){0,1}[0-9a-fA-F]{8}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{12}(\}){0,1}$", RegexOptions.Compiled);

      /// <summary>
      /// This overrides the context overload and returns its own "Invalid GUID" message instead of
      /// ErrorMessage.
      /// </summary>
      protected override ValidationResult IsValid(object value, ValidationContext validationContext)
      {
        if (!isGuid.IsMatch((string)value))
        {
          return new ValidationResult("Invalid GUID");
        }

        return ValidationResult.Success;
      }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class IsValidGuidDigitZero : ValidationAttribute
    {
      /// <summary>
      /// Same pattern as IsGuid, except that the last hex digit must be 0: "…ABC0" passes and
      /// "…ABC5" fails. This matches the base code form produced by DsUIProduct.MainProductCode.
      /// </summary>
      private static Regex isGuid = new Regex(@"^(\{){0,1}[0-9a-fA-F]{8}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{11}[0]{1}(\}){0,1}$", RegexOptions.Compiled);

      public override bool IsValid(object value)
      {
        try
        {
          bool valid = true;
          // Convert.ToString turns null into an empty string, which fails the pattern. A Guid
          // value is formatted with hyphens and no braces, which matches.
          string myGuid = System.Convert.ToString(value);

          if (!isGuid.IsMatch(myGuid))
          {
            valid = false;
          }

          return valid;
        }
        catch (System.Exception)
        {
          return false;
        }
      }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class IsValidBitSize : ValidationAttribute
    {
      public override bool IsValid(object value)
      {
        // The value must be a boxed int, and only 32 or 64 pass.
        return ((int)value == 32) || ((int)value == 64);
      }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class IsValidIntString : ValidationAttribute
    {
      public override bool IsValid(object value)
      {
        bool valid = true;

        try
        {
          int result;
          // The parse uses the current culture and tolerates surrounding whitespace. "42" passes,
          // while "4.2" and null fail.
          valid = int.TryParse((string)value, out result);
        }
        catch (System.Exception)
        {
          return false;
        }

        return valid;
      }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class IsValidFeaturePath : ValidationAttribute
    {
      public override bool IsValid(object value)
      {
        string featurePath = (string)value;

        if (string.IsNullOrWhiteSpace(featurePath))
        {
          return false;
        }

        // "A\B" passes, while "\A", "A\" and "A\\B" fail.
        if (featurePath.StartsWith(@"\") || featurePath.EndsWith(@"\") || featurePath.Contains(@"\\"))
        {
          return false;
        }

        return true;
      }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class IsValidMsiPlatformValue : ValidationAttribute
    {
      public override bool IsValid(object value)
      {
        bool valid = true;

        string platform = (string)value;

        // no null or empty/whitespace strings allowed
        if (string.IsNullOrWhiteSpace(platform))
        {
          return false;
        }

        // The comparison is ordinal and case-sensitive, so "X64" fails.
        if (!platform.Equals("x86") && !platform.Equals("x64"))
        {
          valid = false;
        }

        return valid;
      }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class IsCompatibilityMatch : ValidationAttribute
    {
      public override bool IsValid(object value)
      {
        bool valid = true;

        string csvn = (string)value;

        // no null or empty/whitespace strings allowed
        if (string.IsNullOrWhiteSpace(csvn))
        {
          return false;
        }

        // The value must equal the configured string exactly. If the setting is missing, the
        // lookup gives null and every value fails.
        string dvdCompatible = System.Configuration.ConfigurationManager.AppSettings["DvdConfigCompatibility"];

        if (!csvn.Equals(dvdCompatible))
        {
          valid = false;
        }

        return valid;
      }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class IsValidFolderName : ValidationAttribute
    {
      public override bool IsValid(object value)
      {
        bool valid = true;
        if (value == null)
        {
          return false;
        }

        string folderAlias = (string)value;

        // no null or empty/whitespace strings allowed
        if (string.IsNullOrWhiteSpace(folderAlias))
        {
          return false;
        }

        // Leading or trailing spaces fail here even though Windows would accept some of them as
        // folder names.
        if (folderAlias.StartsWith(" ") || folderAlias.EndsWith(" "))
        {
          return false;
        }

        //http://stackoverflow.com/questions/62771/how-do-i-check-if-a-given-string-is-a-legal-valid-file-name-under-windows
        if (folderAlias.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
        {
          valid = false;
        }

        return valid;
      }
    }

    public class EnsureOneElementAttribute : ValidationAttribute
    {
      public override bool IsValid(object value)
      {
        // Any IList with at least one element passes; null or a value that is not a list fails.
        if (value is System.Collections.IList list)
        {
          return list.Count > 0;
        }

        return false;
      }
    }

    public class EnsureNoRecursiveProductSetDependencies : ValidationAttribute
    {
      public override bool IsValid(object value)
      {
        // Only one level of dependency is allowed: a set named as a dependency of another set must
        // itself have no dependencies. For example, A depends on B and B depends on C gives false
        // and logs B. A value that is not a List<DsProductSet>, including null, passes.
        if (value is System.Collections.Generic.List<DsProductSet> productSetCollection)
        {
          if (productSetCollection.Count < 2)
          {
            // only one instance of dsProductset available - not more - nothing to check
            return true;
          }

          System.Collections.Generic.List<string> allDependencies = new System.Collections.Generic.List<string>();

          foreach (var productSet in productSetCollection)
          {
            if (productSet.ProductSetDependencies != null)
            {
              allDependencies.AddRange(productSet.ProductSetDependencies);
            }
          }

          // Distinct checks each dependency name only once, even when several sets list it.
          foreach (var dependencies in allDependencies.Distinct().ToList())
          {
            string dep = dependencies;

            foreach (var dsProductSet in productSetCollection.Where(dsProductSet => dep != null && dep.Equals(dsProductSet.UniqueProductSetName)))
            {
              if (dsProductSet.ProductSetDependencies != null && dsProductSet.ProductSetDependencies.Count > 0)
              {
                Logger.Instance.LogErrorMessage($"Child dsProductSet.UniqueProductSetName: <{dsProductSet.UniqueProductSetName}> has also <{dsProductSet.ProductSetDependencies.Count}> dependencies!");
                return false;
              }
            }
          }
        }

        return true;
      }
    }
  }
}
