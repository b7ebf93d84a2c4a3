/*
 * Holds a fixed model version string, read through ApiModels.Version.
 */
using System;

namespace Evmeria.Tordelin.Models {
    public class ApiModels {
        public ApiModels() {
        }

        public static readonly string Version = "0.0.1";
    }
  
}
