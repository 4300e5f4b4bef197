/*
 * Each field is one System.Version built once and shared. Version compares component by component,
 * so 2019.1.3 ranks above 10.1.1 and the two numbering schemes order correctly against each other.
 */
using System;

namespace Roam.Services
{
    /// <summary>
    /// Server versions at which features of the app become available.
    /// </summary>
    public static class WebAppVersions
    {
        public static readonly Version Version10_0_1 = new Version(10, 0, 1);
        public static readonly Version Version10_1_1 = new Version(10, 1, 1);
        public static readonly Version Version2019_1_3 = new Version(2019, 1, 3);
        public static readonly Version Version2020_1_1 = new Version(2020, 1, 1);
        public static readonly Version Version2021_0_0 = new Version(2021, 0, 0);
        public static readonly Version Version2021_1_5 = new Version(2021, 1, 5);
        public static readonly Version Version2022_0_0 = new Version(2022, 0, 0);
        public static readonly Version Version2022_2_0 = new Version(2022, 2, 0);
        public static readonly Version Version2022_3_0 = new Version(2022, 3, 0);
        public static readonly Version Version2023_0_0 = new Version(2023, 0, 0);
    }
}
