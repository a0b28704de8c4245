/*
 * Registers options of a string-to-string dictionary type, filled with each direct child key and
 * value of a configuration section.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace AuthenticationManager.Api.Extensions
{
  [ExcludeFromCodeCoverage]
  public static class ConfigurationExtensions
  {
    public static IServiceCollection ConfigureDictionary<TOptions>(this IServiceCollection services, IConfigurationSection section) where TOptions : class, IDictionary<string, string>
    {
      // The child list is read once, here at registration, so children added to the section later
      // are not copied into the options.
      var sectionChildren = section.GetChildren().ToList();
      return services.Configure<TOptions>(x =>
      {
        // A child that has its own sub-keys has a null Value, so its key is stored with a null
        // value.
        sectionChildren.ForEach(v => x.Add(v.Key, v.Value));
      });
    }
  }
}
