/*
 * Carries the email, password and confirmation text entered for registration, with no validation
 * of its own.
 */
using System;

namespace MyCar.Models
{
    public  class RegisterModel
    {

        public String Email { get; set; }
        public String Password { get; set; }
        public String ConfirmPassword { get; set; }
      
    }
}
