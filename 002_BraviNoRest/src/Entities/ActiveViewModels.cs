/*
 * Holds a single, lazily created instance whose list of open functional test view models is shared
 * by every caller of Instance.
 */
using System;
using System.Collections.Generic;
using BraviNo.Rest.Entities.TestCase;
using BraviNo.Rest.ViewModels;

namespace BraviNo.Rest.Entities {
    class ActiveViewModels {
        private ActiveViewModels() { }

        /// <summary>
        /// Lazy with isThreadSafe set makes concurrent first reads of Instance build only one
        /// object.
        /// </summary>
        private static readonly Lazy<ActiveViewModels> vm = new Lazy<ActiveViewModels>(() => {
            return new ActiveViewModels();
        }, isThreadSafe: true);

        public static ActiveViewModels Instance {
            get { return vm.Value; }
        }

        public List<FunctionalTestViewModel> OpenFunctionalTests = new List<FunctionalTestViewModel>();
    }
}
