// Stand-in for the Oculus media surface native plugin (OculusMediaSurface): keeps the surface state MoviePlayerSample reads; draws nothing.
static int initialized, texWidth, texHeight;
static int surface; // the surface object handle is this variable's address

// The render event (GL.IssuePluginEvent): 0 Initialize, 1 Shutdown, 2 Update.
static void OnRenderEvent(int eventId)
{
	if (eventId == 0) initialized = 1;
	else if (eventId == 1) initialized = 0;
}

void OVR_Media_Surface_Init(void) { initialized = 0; }
void *OVR_Media_Surface_GetObject(void) { return &surface; }
void OVR_Media_Surface_SetTextureParms(int w, int h) { texWidth = w; texHeight = h; }
int OVR_Plugin_IsInitialized(void) { return initialized; }
void *OVR_Media_Surface_GetRenderFunc(void) { return (void *)OnRenderEvent; }
