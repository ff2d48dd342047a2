/*
 * At startup, picks whether to show the welcome screen from the saved ShowWelcomeScreen setting
 * and raises ShowWelcome or NoWelcome. When the user finishes, it saves whether to show it again
 * and raises FinishWelcome.
 */
using System;

using VirtualPuck.Config;

namespace VirtualPuck.Application
{
    public class WelcomeModule
    {
        private readonly IConfigRef configRef;
        private readonly ConfigModule configModule;

        public virtual event Action ShowWelcome;
        public virtual event Action NoWelcome;
        public virtual event Action FinishWelcome;

        public WelcomeModule(IConfigRef configRef, ConfigModule configModule)
        {
            this.configRef = configRef;
            this.configModule = configModule;
        }

        /// <summary>
        /// Raises exactly one of the two events per call. Handlers attached after this runs miss
        /// it.
        /// </summary>
        public virtual void Initialize()
        {
            var show = configRef.Config.ShowWelcomeScreen;            

            if(show) {
                if (ShowWelcome != null)
                {
                    ShowWelcome();
                }
            }
            else 
            {
                if (NoWelcome != null)
                {
                    NoWelcome();
                }
            }            
        }

        public virtual void FinishWelcoming(Boolean welcomeInFuture)
        {            
            // The choice is saved before FinishWelcome is raised, whether or not anyone is
            // subscribed.
            configModule.SetShowWelcomeScreen(welcomeInFuture);
            if (FinishWelcome != null)
            {
                FinishWelcome();
            }
        }
    }
}
