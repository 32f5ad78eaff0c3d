/*
 * Popup subclass that adds nothing and keeps the base class's empty SetData and OnHide.
 */
using UnityEngine;

public class TestLevelStart : PopUpForIngame {

   


}
