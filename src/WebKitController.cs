/*
 * Empty BaseMediator subclass; all behaviour is inherited.
 */
using UnityEngine;

public class WebKitController : BaseMediator {

}
